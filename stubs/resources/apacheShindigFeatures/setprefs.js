// setprefs.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.Prefs.prototype.set = function (key, value) {
    window.parent.widget.preferences.setItem(key, value);
};
