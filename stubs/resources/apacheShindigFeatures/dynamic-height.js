// dynamic-height.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.window.adjustHeight = function (opt_height) {
    gadgets.window.setFrameSize_("height", opt_height || gadgets.window.getHeight_());
};
