<!DOCTYPE html>
<html>
<head>
<meta http-equiv="X-UA-Compatible" content="IE=edge">
<title>Presenter</title>
<style>
html, body { margin: 0; height: 100%; overflow: hidden; font-family: Segoe UI, Arial, sans-serif; }
#bar { height: 28px; line-height: 28px; padding: 0 10px; background: #333; color: #fff; }
#bar a { color: #fff; float: right; }
iframe { border: 0; width: 100%; height: calc(100% - 28px); }
</style>
</head>
<body>
<!-- Presents the module folder given as path=<folder>&host=<host>&port=<port>&mode=<licence status>,
     as served by the local web server; Close ends the viewing. -->
<div id="bar"><a href="/Finish.html">Close</a><span id="mode"></span></div>
<iframe id="module"></iframe>
<script>
var query = {};
var pairs = window.location.search.substring(1).split("&");
for (var i = 0; i < pairs.length; i++) {
    var at = pairs[i].indexOf("=");
    if (at < 1) continue;
    var value = pairs[i].substring(at + 1);
    try { value = decodeURIComponent(value); } catch (e) { }
    query[pairs[i].substring(0, at)] = value;
}
document.getElementById("mode").appendChild(document.createTextNode("Presenting (" + query.mode + ")"));
document.getElementById("module").src = "http://" + query.host + ":" + query.port + "/" + (query.path || "").replace(/\\/g, "/") + "/";
</script>
</body>
</html>
