// Stands in for the flight simulator, a host program that can't be had here: an x64 executable in the
// 12 series whose build output is laid out as an installation (the executable plus Resources/plugins).
static class Simulator { static int Main() { return 0; } }
