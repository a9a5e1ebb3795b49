// uwaStandalone.js: stand-in, written for WidgetConverter, for Netvibes' UWA standalone runtime
// (load.js.php?env=Standalone), which cannot be had; the converter copies it into each UWA widget as load.js.
// It gives the page the UWA widget object, its values kept in the W3C widget's preferences, and UWA.Data.
var NV_PATH = "http:\/\/www.netvibes.com\/";
var UWA = window.UWA || {};
UWA.W3CWidget = window.widget;
UWA.Widget = function () {
    this.lang="en_US";this.locale="us";
    this.body = null;
    this.onLoad = null;
};
UWA.Widget.prototype.setTitle = function (title) {
    document.title = title;
};
UWA.Widget.prototype.setBody = function (content) {
    this.body = this.body || document.body;
    if (typeof content === "string") {
        this.body.innerHTML = content;
    } else {
        this.body.innerHTML = "";
        this.body.appendChild(content);
    }
};
UWA.Widget.prototype.getValue = function (name) {
    return UWA.W3CWidget.preferences.getItem(name);
};
UWA.Widget.prototype.setValue = function (name, value) {
    UWA.W3CWidget.preferences.setItem(name, value);
    return value;
};
UWA.Data = {
    request: function (a, f) {
        var read;
        switch(f.type) {
            case "xml":
                read = function (request) { return request.responseXML; };
                break;
            case "json":
                read = function (request) { return JSON.parse(request.responseText); };
                break;
            default:
                read = function (request) { return request.responseText; };
        }
        var request = new XMLHttpRequest();
        request.open((f.method || "GET").toUpperCase(), a, true);
        request.onreadystatechange = function () {
            if (request.readyState === 4 && f.onComplete) {
                f.onComplete(read(request));
            }
        };
        request.send(f.parameters || null);
    },
    getText: function (url, callback) {
        UWA.Data.request(url, { type: "text", onComplete: callback });
    },
    getXml: function (url, callback) {
        UWA.Data.request(url, { type: "xml", onComplete: callback });
    },
    getJson: function (url, callback) {
        UWA.Data.request(url, { type: "json", onComplete: callback });
    }
};
var widget = new UWA.Widget();
window.addEventListener("load", function () {
    widget.body = widget.body || document.body;
    if (typeof widget.onLoad === "function") {
        widget.onLoad();
    }
}, false);
