// Stand-in for the game's socket.io chat server (npm socket.io on the shared http server): "new user" registers a
// name and answers "isOnline" (true when that name is already connected elsewhere), "send message" goes to everyone
// as "new message", "whisper" goes to the named user and back to the sender; a user is offline when the socket closes.
const { Server } = require('socket.io');

exports.attach = (ctx) => {
  // destroyUpgrade off: the other modules' websocket upgrades on the same server must be left alone.
  const io = new Server(ctx.server, { destroyUpgrade: false });
  const online = new Map(); // username -> socket

  io.on('connection', (socket) => {
    socket.on('new user', (data) => {
      const name = data && data.username;
      if (!name) return;
      const other = online.get(name);
      const taken = !!other && other !== socket && other.connected;
      socket.emit('isOnline', { result: taken });
      if (taken) return;
      if (socket.username && online.get(socket.username) === socket) online.delete(socket.username);
      socket.username = name;
      online.set(name, socket);
    });

    socket.on('send message', (data) => {
      if (!socket.username || !data || typeof data.message !== 'string') return;
      io.emit('new message', { username: socket.username, message: data.message });
    });

    socket.on('whisper', (data) => {
      if (!socket.username || !data || typeof data.message !== 'string') return;
      const msg = { username: socket.username, whisperto: data.whisperto, message: data.message };
      const to = online.get(data.whisperto);
      if (to && to !== socket) to.emit('whisper', msg);
      socket.emit('whisper', msg);
    });

    socket.on('disconnect', () => {
      if (socket.username && online.get(socket.username) === socket) online.delete(socket.username);
    });
  });
};
