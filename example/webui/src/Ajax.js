// loads a source from the board's EEPROM and runs it
function load(addr, len) {
  var req = new XMLHttpRequest();
  req.open("GET", "/eeprom?addr=" + addr + "&len=" + len, false);
  req.send();
  eval(req.responseText);
}
load(12000, 1000);
