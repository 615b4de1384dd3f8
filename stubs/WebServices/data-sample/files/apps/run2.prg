Sample app, version 2.
