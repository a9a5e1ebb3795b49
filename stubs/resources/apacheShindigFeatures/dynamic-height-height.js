// dynamic-height-height.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.window.getHeight_ = function () {
    return Math.max(document.body.scrollHeight, document.documentElement.scrollHeight);
};
