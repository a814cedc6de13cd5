// Collects the user's details of the wizard form and hands them to the viewer through
// window.external.WizardFinished as <wizxml><user firstname=".." lastname=".." password=".."
// address=".." city=".." state=".." zip=".." phone=".." org=".."/></wizxml>.
var fields = ["firstname", "lastname", "password", "address", "city", "state", "zip", "phone", "org"];

function escapeXml(value) {
    return value.replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;");
}

function finishWizard(form) {
    var message = document.getElementById("message");
    if (!/\S/.test(form.firstname.value) || !/\S/.test(form.lastname.value)) {
        message.innerHTML = "Please enter your first and last name.";
        return false;
    }
    if (form.password.value == "" || form.password.value != form.confirm.value) {
        message.innerHTML = "Please enter the same password twice.";
        return false;
    }
    var xml = "<wizxml><user";
    for (var i = 0; i < fields.length; i++) {
        xml += " " + fields[i] + "=\"" + escapeXml(form[fields[i]].value) + "\"";
    }
    xml += " /></wizxml>";
    form.style.display = "none";
    message.innerHTML = "Your account is being created...";
    window.external.WizardFinished(xml);
    return false;
}
