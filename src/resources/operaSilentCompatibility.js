// operaSilentCompatibility.js, copied by WidgetConverter into Opera widgets converted in batch mode:
// the calls of widget.addEventListener stay in the code there, so it is defined as doing nothing.
widget.addEventListener = function () {
};
