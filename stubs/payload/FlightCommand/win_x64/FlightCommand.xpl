Stand-in for the plugin binary: the real one is a separate product that cannot be had here.
