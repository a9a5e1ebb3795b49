// iGoogleWidgetMode.js, copied by WidgetConverter into every converted iGoogle gadget:
// myWidgetModeGetter() gives the iGoogle view of the current W3C view mode.
function myWidgetModeGetter() {
    var w3cWidget = window.widget || window.parent.widget;
    if (w3cWidget && (w3cWidget.viewMode === "fullscreen" || w3cWidget.viewMode === "maximized")) {
        return "canvas";
    }
    return "default";
}
