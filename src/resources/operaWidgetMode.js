// operaWidgetMode.js, copied by WidgetConverter into Opera widgets that read widget.widgetMode:
// myWidgetModeGetter() gives the Opera widget mode of the current W3C view mode.
function myWidgetModeGetter() {
    switch (widget.viewMode) {
        case "windowed":
            return "application";
        case "fullscreen":
            return "fullscreen";
        case "minimized":
            return "docked";
        default:
            return "widget";
    }
}
