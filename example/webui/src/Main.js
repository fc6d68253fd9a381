// fills the page once the sources are loaded
function main() {
  var header = document.getElementById("headerDiv");
  header.innerHTML = "Robot " + Build.version;
  load(Sources2["Main.js"][0], Sources2["Main.js"][1]);
}
