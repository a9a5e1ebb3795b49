// dynamic-width.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.window.adjustWidth = function (opt_width) {
    gadgets.window.setFrameSize_("width", opt_width || gadgets.window.getWidth_());
};
