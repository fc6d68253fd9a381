// small helpers shared by the sources
function byId(id) {
  return document.getElementById(id);
}
