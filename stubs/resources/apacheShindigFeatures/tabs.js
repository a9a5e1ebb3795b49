// tabs.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// Tabs over the gadget's content: a row of titles, and one content area per tab.
gadgets.TabSet = function (opt_moduleId, opt_defaultTab, opt_container) {
    var container = typeof opt_container === "string" ? document.getElementById(opt_container) : opt_container;
    container = container || document.body;
    this.header_ = document.createElement("div");
    this.header_.className = "tablib_table";
    container.insertBefore(this.header_, container.firstChild);
    this.body_ = document.createElement("div");
    container.insertBefore(this.body_, this.header_.nextSibling);
    this.defaultTab_ = opt_defaultTab;
    this.tabs_ = [];
};
gadgets.TabSet.prototype.addTab = function (title, opt_params) {
    var params = opt_params || {};
    var content = params.contentContainer || document.createElement("div");
    content.id = content.id || "tab_" + this.tabs_.length;
    this.body_.appendChild(content);
    var label = document.createElement("span");
    label.className = "tablib_unselected";
    label.style.cursor = "pointer";
    label.appendChild(document.createTextNode(title));
    var self = this;
    var index = this.tabs_.length;
    label.onclick = function () {
        self.setSelectedTab(index);
    };
    this.header_.appendChild(label);
    this.tabs_.push({ label: label, content: content, callback: params.callback });
    if (index === 0 || this.defaultTab_ === title) {
        this.setSelectedTab(index);
    } else {
        content.style.display = "none";
    }
    return content.id;
};
gadgets.TabSet.prototype.setSelectedTab = function (tabIndex) {
    for (var i = 0; i < this.tabs_.length; i++) {
        this.tabs_[i].label.className = i === tabIndex ? "tablib_selected" : "tablib_unselected";
        this.tabs_[i].content.style.display = i === tabIndex ? "" : "none";
    }
    if (this.tabs_[tabIndex].callback) {
        this.tabs_[tabIndex].callback(this.tabs_[tabIndex].content.id);
    }
};
