// Stand-in for the game's servers: the Photon relay, the PlayFab backend, Firebase's REST tree and the socket.io
// chat server, in one Node.js program listening on 127.0.0.1 only. Start: node stubs/server/server.js [port]
const http = require('http');

const port = Number(process.argv[2] || process.env.STANDIN_PORT || 7777);
const routes = [];
const server = http.createServer((req, res) => {
  for (const [prefix, handler] of routes) if (req.url.startsWith(prefix)) return handler(req, res);
  res.writeHead(404).end();
});
const ctx = { server, route: (prefix, handler) => routes.push([prefix, handler]) };
for (const part of ['./photon', './playfab', './firebase', './chat']) require(part).attach(ctx);
server.listen(port, '127.0.0.1', () => console.log(`stand-in server listening on 127.0.0.1:${port}`));
