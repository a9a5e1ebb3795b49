// operaShowNotification.js, copied by WidgetConverter into every converted Opera widget:
// the Opera notification function; the message shows on top of the page until the user clicks it,
// and the click calls the callback.
widget.showNotification = function (message, callback) {
    var note = document.createElement("div");
    note.style.cssText = "position:fixed;top:0;left:0;right:0;padding:6px;background:#ffffe1;border:1px solid #888;cursor:pointer;z-index:10000";
    note.appendChild(document.createTextNode(message));
    note.onclick = function () {
        note.parentNode.removeChild(note);
        if (typeof callback === "function") {
            callback();
        }
    };
    document.body.appendChild(note);
};
