// UWA_Opera_Alone.js: stand-in, written for WidgetConverter, for Netvibes' UWA library for Opera widgets
// (standalone build), which cannot be had: a small UWA runtime on the widget object, its values kept
// through the Opera preference functions of operaPreferences.js.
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
UWA.Data = {
    request: function (g, f) {
        var h = new XMLHttpRequest(), j = (f.method || "GET").toUpperCase();
        h.open(j,g,true);
        h.onreadystatechange = function () {
            if (h.readyState === 4 && f.onComplete) {
                f.onComplete(f.type === "xml" ? h.responseXML : (f.type === "json" ? JSON.parse(h.responseText) : h.responseText));
            }
        };
        h.send(f.parameters || null);
    }
};
window.addEventListener("load", function () {
    widget.body = widget.body || document.body;
    if (typeof widget.onLoad === "function") {
        widget.onLoad();
    }
}, false);
