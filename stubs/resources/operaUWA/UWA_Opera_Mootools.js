// UWA_Opera_Mootools.js: stand-in, written for WidgetConverter, for Netvibes' UWA library for Opera widgets
// (MooTools build), which cannot be had: a small UWA runtime on the widget object, its values kept
// through the Opera preference functions of operaPreferences.js, its requests made by a request object.
var UWA = window.UWA || {};
widget.body = null;
widget.onLoad = null;
widget.setBody = function (content) {
    widget.body = widget.body || document.body;
    if (typeof content === "string") {
        widget.body.innerHTML = content;
    } else {
        widget.body.innerHTML = "";
        widget.body.appendChild(content);
    }
};
widget.getValue = function (name) {
    return widget.preferenceForKey(name);
};
widget.setValue = function (name, value) {
    widget.setPreferenceForKey(value, name);
    return value;
};
UWA.Request = function (options) {
    this.options = options;
};
UWA.Request.prototype.send = function (e, f) {
    var n = new XMLHttpRequest(), options = this.options;
    n.open(e.toUpperCase(),f,this.options.async);
    n.onreadystatechange = function () {
        if (n.readyState === 4 && options.onComplete) {
            options.onComplete(options.type === "xml" ? n.responseXML : (options.type === "json" ? JSON.parse(n.responseText) : n.responseText));
        }
    };
    n.send(options.parameters || null);
};
UWA.Data = {
    request: function (url, options) {
        options.async = true;
        new UWA.Request(options).send(options.method || "get", url);
    }
};
window.addEventListener("load", function () {
    widget.body = widget.body || document.body;
    if (typeof widget.onLoad === "function") {
        widget.onLoad();
    }
}, false);
