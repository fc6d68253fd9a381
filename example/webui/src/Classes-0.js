// settings of this build
var Build = {
  deploy: /*deploy*/false,
  version: /*version*/"x.x.x"
};
