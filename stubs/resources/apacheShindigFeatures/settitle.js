// settitle.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.window.setTitle = function (title) {
    document.title = title;
    window.parent.document.title = title;
};
