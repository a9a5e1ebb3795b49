// minimessage.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// Messages shown on top of the gadget's content.
gadgets.MiniMessage = function (opt_moduleId, opt_container) {
    this.container_ = opt_container || document.body;
};
gadgets.MiniMessage.prototype.createStaticMessage = function (message) {
    var element = document.createElement("div");
    element.className = "mmlib_table";
    if (typeof message === "string") {
        element.innerHTML = message;
    } else {
        element.appendChild(message);
    }
    this.container_.insertBefore(element, this.container_.firstChild);
    return element;
};
gadgets.MiniMessage.prototype.createDismissibleMessage = function (message, opt_callback) {
    var element = this.createStaticMessage(message);
    var self = this;
    var close = document.createElement("a");
    close.href = "#";
    close.appendChild(document.createTextNode(" x"));
    close.onclick = function () {
        if (!opt_callback || opt_callback() !== false) {
            self.dismissMessage(element);
        }
        return false;
    };
    element.appendChild(close);
    return element;
};
gadgets.MiniMessage.prototype.dismissMessage = function (message) {
    if (message.parentNode) {
        message.parentNode.removeChild(message);
    }
};
