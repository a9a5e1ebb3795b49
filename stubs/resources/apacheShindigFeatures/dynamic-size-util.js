// dynamic-size-util.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// The view page stands in the frame of index.html: its size is the frame's size.
gadgets.window = gadgets.window || {};
gadgets.window.setFrameSize_ = function (dimension, size) {
    if (window.frameElement) {
        window.frameElement.style[dimension] = size + "px";
    }
};
