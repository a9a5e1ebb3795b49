// io.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// The converter puts the proxy address of the request in place of the placeholder, as var proxyUrl = ...(url);
gadgets.io = gadgets.io || {};
gadgets.io.RequestParameters = { METHOD: "METHOD", CONTENT_TYPE: "CONTENT_TYPE", POST_DATA: "POST_DATA", HEADERS: "HEADERS" };
gadgets.io.ContentType = { TEXT: "TEXT", DOM: "DOM", JSON: "JSON" };
gadgets.io.MethodType = { GET: "GET", POST: "POST" };
gadgets.io.makeRequest = function (url, callback, opt_params) {
    var params = opt_params || {};
    __IG_Comp_proxy__
    var request = new XMLHttpRequest();
    request.open(params.METHOD || "GET", proxyUrl, true);
    var headers = params.HEADERS || {};
    for (var name in headers) {
        if (headers.hasOwnProperty(name)) {
            request.setRequestHeader(name, headers[name]);
        }
    }
    request.onreadystatechange = function () {
        if (request.readyState !== 4) {
            return;
        }
        var response = { rc: request.status, text: request.responseText, data: null, errors: [] };
        if (request.status >= 400) {
            response.errors.push("Error " + request.status);
        } else if (params.CONTENT_TYPE === "DOM") {
            response.data = request.responseXML;
        } else if (params.CONTENT_TYPE === "JSON") {
            try {
                response.data = JSON.parse(request.responseText);
            } catch (e) {
                response.errors.push(e.message);
            }
        } else {
            response.data = request.responseText;
        }
        callback(response);
    };
    request.send(params.POST_DATA || null);
};
