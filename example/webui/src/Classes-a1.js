// where the sources stand in the EEPROM: [address, size]
var Sources1 = {
  "Ajax.js": [/*Ajax.js|addr*/0, /*Ajax.js|size*/0],
  "Classes-0.js": [/*Classes-0.js|addr*/0, /*Classes-0.js|size*/0],
  "Classes-a2.js": [/*Classes-a2.js|addr*/0, /*Classes-a2.js|size*/0],
  "Classes-a3.js": [/*Classes-a3.js|addr*/0, /*Classes-a3.js|size*/0]
};
