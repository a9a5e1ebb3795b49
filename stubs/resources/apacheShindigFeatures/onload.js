// onload.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// gadgets.util.registerOnLoadHandler and runOnLoadHandlers stand in util.js.
