// prefs.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// The converter puts the module id in place of its placeholder; the messages come escaped from iGoogleLocaliseFile.js,
// the user preferences from the W3C widget of index.html.
gadgets.Prefs = function (opt_moduleId) {
    this.moduleId_ = opt_moduleId || __MODULE_ID__;
};
gadgets.Prefs.messages_ = {};
gadgets.Prefs.setMessages_ = function (messages) {
    for (var key in messages) {
        if (messages.hasOwnProperty(key)) {
            gadgets.Prefs.messages_[key] = unescape(messages[key]);
        }
    }
};
gadgets.Prefs.prototype.getModuleId = function () {
    return this.moduleId_;
};
gadgets.Prefs.prototype.getMsg = function (key) {
    var message = gadgets.Prefs.messages_[key];
    return message === undefined ? "" : message;
};
gadgets.Prefs.prototype.getString = function (key) {
    var value = window.parent.widget.preferences.getItem(key);
    return value === null ? "" : String(value);
};
gadgets.Prefs.prototype.getInt = function (key) {
    var value = parseInt(this.getString(key), 10);
    return isNaN(value) ? 0 : value;
};
gadgets.Prefs.prototype.getBool = function (key) {
    return this.getString(key) === "true";
};
gadgets.Prefs.prototype.getLang = function () {
    return setPrefSettingsLang;
};
gadgets.Prefs.prototype.getCountry = function () {
    return setPrefSettingsCountry;
};
