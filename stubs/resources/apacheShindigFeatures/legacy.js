// legacy.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// The _IG_ functions of the old iGoogle API, on top of the gadgets API.
var _IG_Prefs = gadgets.Prefs;
var _IG_RegisterOnloadHandler = gadgets.util.registerOnLoadHandler;
function _IG_FetchContent(url, callback) {
    gadgets.io.makeRequest(url, function (response) {
        callback(response.data);
    });
}
function _IG_FetchXmlContent(url, callback) {
    var params = {};
    params[gadgets.io.RequestParameters.CONTENT_TYPE] = gadgets.io.ContentType.DOM;
    gadgets.io.makeRequest(url, function (response) {
        callback(response.data);
    }, params);
}
function _IG_AdjustIFrameHeight(opt_height) {
    gadgets.window.adjustHeight(opt_height);
}
function _IG_SetTitle(title) {
    gadgets.window.setTitle(title);
}
