// SCORM 1.2 API of the SCORMContainer pages. The session XML that window.external.InitializeRTESession
// returns backs the data model; LMSCommit posts it back through window.external.LMSCommit, and
// LMSFinish posts it with finish and then ends the viewing at /Finish.html.
var API = (function () {
    var state = 0; // 0 not initialized, 1 initialized, 2 finished
    var lastError = "0";
    var diagnostic = "";
    var reply = null;
    var errors = {};
    var keywords = {
        "cmi.core._children": "student_id,student_name,lesson_location,credit,lesson_status,entry,score,total_time,lesson_mode,exit,session_time",
        "cmi.core.score._children": "raw,min,max",
        "cmi.interactions._children": "id,objectives,time,type,correct_responses,weighting,student_response,result,latency"
    };
    var readOnly = /^cmi\.(core\.(student_id|student_name|credit|entry|total_time|lesson_mode)|launch_data|comments_from_lms|student_data\..*)$/;
    var writeOnly = /^cmi\.core\.(exit|session_time)$|^cmi\.interactions\.\d+\.(?!.*_count$)/;

    function parse(text) {
        var doc;
        if (window.DOMParser) {
            doc = new DOMParser().parseFromString(text, "text/xml");
        } else {
            doc = new ActiveXObject("Microsoft.XMLDOM");
            doc.async = false;
            doc.loadXML(text);
        }
        return doc;
    }
    function serialize(node) {
        return window.XMLSerializer ? new XMLSerializer().serializeToString(node) : node.xml;
    }
    function name(node) {
        return node.localName || node.baseName;
    }
    function text(node) {
        return node.textContent !== undefined ? node.textContent : node.text;
    }
    function children(node, childName) {
        var list = [];
        for (var n = node ? node.firstChild : null; n; n = n.nextSibling) {
            if (n.nodeType == 1 && name(n) == childName) list.push(n);
        }
        return list;
    }
    function child(node, childName) {
        return children(node, childName)[0] || null;
    }
    function session() {
        return child(reply.documentElement, "session");
    }

    // Reads a reply of the RTE: its document when the result is "true", else false, keeping its error.
    function accept(xml) {
        var doc = null;
        try { doc = parse(xml); } catch (e) { }
        if (!doc || !doc.documentElement || name(doc.documentElement) != "rte") {
            lastError = "101";
            diagnostic = "No reply from the RTE";
            return false;
        }
        var error = child(doc.documentElement, "errorState");
        if (doc.documentElement.getAttribute("result") != "true") {
            lastError = error ? error.getAttribute("code") : "101";
            var message = error ? error.getElementsByTagName("*") : [];
            diagnostic = message.length ? text(message[message.length - 1]) : "";
            return false;
        }
        lastError = "0";
        diagnostic = "";
        return doc;
    }

    // Finds the session element for a data model name, e.g. cmi.core.score.raw gives
    // cmi/core/score/raw and cmi.interactions.0.id gives cmi/interactions/interaction[0]/id;
    // create makes the missing elements.
    function find(element, create) {
        var parts = element.split(".");
        var node = child(session(), "cmi");
        for (var i = 1; i < parts.length && node; i++) {
            var part = parts[i].replace(/_([a-z])/g, function (m, c) { return c.toUpperCase(); });
            var next = child(node, part);
            if (/^\d+$/.test(part)) {
                part = name(node).replace(/s$/, "");
                var items = children(node, part);
                next = items[parseInt(parts[i], 10)];
                // Array entries are added in order only.
                if (!next && parseInt(parts[i], 10) != items.length) return null;
            }
            if (!next && create) {
                var doc = node.ownerDocument;
                next = doc.createElementNS ? doc.createElementNS(node.namespaceURI, part) : doc.createNode(1, part, node.namespaceURI);
                node.appendChild(next);
            }
            node = next || null;
        }
        return node;
    }

    function seconds(time) {
        var p = (time || "0:0:0").split(":");
        return parseInt(p[0], 10) * 3600 + parseInt(p[1], 10) * 60 + parseFloat(p[2]);
    }
    function timespan(total) {
        total = Math.round(total);
        var h = "000" + Math.floor(total / 3600), m = "0" + Math.floor(total / 60) % 60, s = "0" + total % 60;
        return h.substr(h.length - 4) + ":" + m.substr(m.length - 2) + ":" + s.substr(s.length - 2);
    }

    function commit(finish) {
        var s = session();
        var cmi = child(s, "cmi");
        var xml = "<session xmlns=\"" + cmi.namespaceURI + "\"";
        var ids = ["sessionid", "userid", "curriculumid", "activityid", "moduleid"];
        for (var i = 0; i < ids.length; i++) xml += " " + ids[i] + "=\"" + s.getAttribute(ids[i]) + "\"";
        xml += ">" + serialize(cmi) + "</session>";
        var doc = accept(window.external.LMSCommit(s.getAttribute("sessionid"), "", xml, finish ? "true" : "false"));
        if (!doc) return "false";
        reply = doc;
        return "true";
    }

    function running(param) {
        if (param !== "" && param !== undefined) { lastError = "201"; return false; }
        if (state != 1) { lastError = "301"; return false; }
        return true;
    }

    return {
        // Starts the session of the page's userid and moduleid before the content loads.
        start: function (query) {
            var doc = accept(window.external.InitializeRTESession("", query.userid, query.moduleid, ""));
            if (!doc) return false;
            reply = doc;
            var entries = children(child(child(doc.documentElement, "config"), "errors"), "entry");
            for (var i = 0; i < entries.length; i++) errors[entries[i].getAttribute("code")] = entries[i].getAttribute("text");
            return true;
        },
        LMSInitialize: function (param) {
            if (param !== "" && param !== undefined) { lastError = "201"; return "false"; }
            if (!reply) return "false";
            if (state != 0) { lastError = "101"; return "false"; }
            var s = session();
            if (!accept(window.external.LMSInitialize(s.getAttribute("sessionid"), ""))) return "false";
            state = 1;
            return "true";
        },
        LMSGetValue: function (element) {
            if (!running("")) return "";
            element = String(element);
            if (keywords[element]) { lastError = "0"; return keywords[element]; }
            if (!/^cmi\./.test(element)) { lastError = "201"; return ""; }
            if (writeOnly.test(element)) { lastError = "404"; return ""; }
            lastError = "0";
            if (/\._count$/.test(element)) {
                var list = find(element.replace(/\._count$/, ""), false);
                return list ? String(children(list, name(list).replace(/s$/, "")).length) : "0";
            }
            var node = find(element, false);
            return node ? text(node) : "";
        },
        LMSSetValue: function (element, value) {
            if (!running("")) return "false";
            element = String(element);
            if (/\._(children|count)$/.test(element)) { lastError = "402"; return "false"; }
            if (!/^cmi\./.test(element)) { lastError = "201"; return "false"; }
            if (readOnly.test(element)) { lastError = "403"; return "false"; }
            var node = find(element, true);
            if (!node) { lastError = "201"; return "false"; }
            if (node.textContent !== undefined) node.textContent = String(value); else node.text = String(value);
            // The RTE records a score as a result only when it carries this mark.
            if (element == "cmi.core.score.raw") node.setAttribute("state", "modified");
            lastError = "0";
            return "true";
        },
        LMSCommit: function (param) {
            if (!running(param)) return "false";
            return commit(false);
        },
        LMSFinish: function (param) {
            if (!running(param)) return "false";
            var total = find("cmi.core.total_time", true);
            var spent = find("cmi.core.session_time", false);
            var sum = timespan(seconds(text(total)) + seconds(spent ? text(spent) : ""));
            if (total.textContent !== undefined) total.textContent = sum; else total.text = sum;
            var result = commit(true);
            state = 2;
            setTimeout(function () { window.location.href = "/Finish.html"; }, 0);
            return result;
        },
        LMSGetLastError: function () {
            return lastError;
        },
        LMSGetErrorString: function (code) {
            return errors[code] || "";
        },
        LMSGetDiagnostic: function (code) {
            return diagnostic || errors[code || lastError] || "";
        }
    };
})();

// Reads the page's query string, e.g. ?userid=1&moduleid=2&url=Course/index.html&width=100%.
function queryString() {
    var query = {};
    var pairs = window.location.search.substring(1).split("&");
    for (var i = 0; i < pairs.length; i++) {
        var at = pairs[i].indexOf("=");
        if (at < 1) continue;
        var value = pairs[i].substring(at + 1);
        // The viewer does not encode its values, so a width of 100% stays as it is.
        try { value = decodeURIComponent(value); } catch (e) { }
        query[pairs[i].substring(0, at)] = value;
    }
    return query;
}

// Starts the session and loads the module into the frame.
function openModule(frame) {
    var query = queryString();
    if (query.width) frame.style.width = /^\d+$/.test(query.width) ? query.width + "px" : query.width;
    if (query.height) frame.style.height = /^\d+$/.test(query.height) ? query.height + "px" : query.height;
    API.start(query);
    frame.src = query.url;
}
