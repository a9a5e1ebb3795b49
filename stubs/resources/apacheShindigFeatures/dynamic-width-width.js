// dynamic-width-width.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.window.getWidth_ = function () {
    return Math.max(document.body.scrollWidth, document.documentElement.scrollWidth);
};
