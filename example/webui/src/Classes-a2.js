// where the sources stand in the EEPROM: [address, size]
var Sources2 = {
  "Main.js": [/*Main.js|addr*/0, /*Main.js|size*/0]
};
