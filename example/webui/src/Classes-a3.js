// where the sources stand in the EEPROM: [address, size]
var Sources3 = {
  "Util.js": [/*Util.js|addr*/0, /*Util.js|size*/0]
};
