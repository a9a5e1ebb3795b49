// views.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.views = gadgets.views || {};
gadgets.views.View = function (name) {
    this.name_ = name;
};
gadgets.views.View.prototype.getName = function () {
    return this.name_;
};
gadgets.views.getCurrentView = function () {
    return new gadgets.views.View(myWidgetModeGetter());
};
