// Stand-in for Photon's cloud (the PUN classic game server): a plain relay for the client stand-in in
// stubs/Plugins/Photon. One websocket per client on /photon, one JSON message per frame: client -> server {op, ...},
// server -> client {ev, ...}. Values come typed by the client (see Wire.cs); the server only stores, compares and
// forwards them. Per game version: a lobby of rooms (max players, open/visible, custom and lobby-listed properties).
// Per room: players with actor numbers, names and properties, the master client (the lowest actor number takes over
// when the master leaves), cached events (instantiations and buffered RPCs) replayed in order to players who join
// later and dropped with their view or, in rooms that clean up, with the player who sent them (scene objects stay),
// view owners, and serialization forwarded to the others. Server time: milliseconds since this server started.
const { WebSocketServer } = require('ws');
const { randomUUID } = require('crypto');

const start = Date.now();
const now = () => Date.now() - start;
const id = (k) => JSON.stringify(k);
const apps = new Map(); // game version -> { rooms: Map(name -> room), lobby: Set(client) }

exports.attach = ({ server }) => {
  const wss = new WebSocketServer({ noServer: true });
  server.on('upgrade', (req, socket, head) => {
    if (req.url.split('?')[0] !== '/photon') return;
    wss.handleUpgrade(req, socket, head, (ws) => serve(ws));
  });
};

function app(version) {
  if (!apps.has(version)) apps.set(version, { rooms: new Map(), lobby: new Set() });
  return apps.get(version);
}

function send(c, msg) { if (c.ws.readyState === 1) c.ws.send(JSON.stringify(msg)); }
function all(room, msg) { for (const p of room.players.values()) send(p, msg); }
function others(room, c, msg) { for (const p of room.players.values()) if (p !== c) send(p, msg); }
function to(room, actor, msg) { const p = room.players.get(actor); if (p) send(p, msg); }

// Properties: a Map from the typed key's JSON to [key, value]; a null value removes the key.
function merge(map, pairs) {
  for (const [k, v] of pairs || []) if (v === null) map.delete(id(k)); else map.set(id(k), [k, v]);
}
const pairs = (map) => [...map.values()];
const player = (c) => ({ actor: c.actor, name: c.name, props: pairs(c.props) });

function listing(room) {
  const props = pairs(room.props).filter(([k]) => Array.isArray(k) && k[0] === 's' && room.lobbyKeys.includes(k[1]));
  return { name: room.name, count: room.players.size, max: room.max, open: room.open, props };
}

function roomList(a) { return [...a.rooms.values()].filter((r) => r.visible).map(listing); }
function pushList(a) { const list = roomList(a); for (const c of a.lobby) send(c, { ev: 'rooms', list }); }
function fail(c, op, code, msg) { send(c, { ev: 'fail', op, code, msg }); }

function serve(ws) {
  const c = { ws, app: null, name: '', props: new Map(), room: null, actor: 0 };
  ws.on('message', (data) => {
    let m;
    try { m = JSON.parse(data); } catch { return; }
    if (m && (c.app || m.op === 'hello')) handle(c, m);
  });
  ws.on('close', () => {
    if (c.room) leave(c);
    if (c.app) c.app.lobby.delete(c);
  });
}

function handle(c, m) {
  const r = c.room;
  switch (m.op) {
    case 'hello':
      c.app = app(String(m.version));
      c.name = String(m.name || '');
      return send(c, { ev: 'welcome', time: now() });
    case 'ping': return send(c, { ev: 'pong', c: m.c, time: now() });
    case 'lobby':
      c.app.lobby.add(c);
      send(c, { ev: 'lobby' });
      return send(c, { ev: 'rooms', list: roomList(c.app) });
    case 'create': {
      if (r) return;
      const name = m.name || randomUUID();
      if (c.app.rooms.has(name)) return fail(c, 'create', 32766, 'A game with the specified id already exist.');
      const room = {
        app: c.app, name, max: m.max | 0, open: m.open !== false, visible: m.visible !== false, props: new Map(),
        lobbyKeys: m.lobbyKeys || [], cleanup: m.cleanup !== false, players: new Map(), next: 1, master: 0,
        cache: [], owners: new Map(),
      };
      merge(room.props, m.props);
      c.app.rooms.set(name, room);
      return enter(c, room, m, true);
    }
    case 'join': {
      if (r) return;
      const room = c.app.rooms.get(m.name);
      if (!room) return fail(c, 'join', 32758, 'Game does not exist');
      if (!room.open) return fail(c, 'join', 32764, 'Game closed');
      if (room.max && room.players.size >= room.max) return fail(c, 'join', 32765, 'Game full');
      return enter(c, room, m, false);
    }
    case 'random': {
      if (r) return;
      const room = [...c.app.rooms.values()].find((x) => x.open && x.visible && !(x.max && x.players.size >= x.max));
      if (!room) return fail(c, 'random', 32760, 'No match found');
      return enter(c, room, m, false);
    }
    case 'name':
      c.name = String(m.name || '');
      if (r) others(r, c, { ev: 'name', actor: c.actor, name: c.name });
      return;
  }
  if (!r) return;
  switch (m.op) {
    case 'leave':
      leave(c);
      return send(c, { ev: 'left' });
    case 'props': {
      const target = m.actor ? r.players.get(m.actor) : r;
      if (!target) return;
      const map = target.props;
      if (m.expected && !m.expected.every(([k, v]) => id(map.has(id(k)) ? map.get(id(k))[1] : null) === id(v))) return;
      merge(map, m.p);
      const ev = { ev: 'props', actor: m.actor || 0, p: m.p };
      if (m.expected) all(r, ev); else others(r, c, ev);
      if (!m.actor) pushList(r.app);
      return;
    }
    case 'master':
      if (m.expected !== r.master || !r.players.has(m.actor)) return;
      r.master = m.actor;
      return all(r, { ev: 'master', actor: r.master });
    case 'kick':
      if (c.actor === r.master) to(r, m.actor, { ev: 'kick', s: c.actor });
      return;
    case 'rpc': {
      const ev = { ev: 'rpc', s: c.actor, v: m.v, m: m.m, a: m.a, t: now() };
      if (m.to === 'all') all(r, ev);
      else if (m.to === 'others') others(r, c, ev);
      else to(r, m.to === 'master' ? r.master : m.to, ev);
      if (m.buffered) r.cache.push({ actor: c.actor, views: [m.v], ev });
      return;
    }
    case 'inst': {
      const ev = { ev: 'inst', s: c.actor, p: m.p, pos: m.pos, rot: m.rot, v: m.v, d: m.d, scene: !!m.scene, t: now() };
      r.cache.push({ actor: c.actor, global: !!m.scene, views: m.v, ev });
      return others(r, c, ev);
    }
    case 'destroy':
      drop(r, new Set(m.v));
      return others(r, c, { ev: 'destroy', v: m.v });
    case 'ser': return others(r, c, { ev: 'ser', s: c.actor, t: now(), d: m.d });
    case 'request': return all(r, { ev: 'request', s: c.actor, v: m.v, owner: m.owner });
    case 'owner':
      r.owners.set(m.v, m.actor);
      return all(r, { ev: 'owner', v: m.v, actor: m.actor });
  }
}

function enter(c, room, m, created) {
  c.app.lobby.delete(c);
  c.room = room;
  c.actor = room.next++;
  c.props = new Map();
  merge(c.props, m.player);
  if (!room.master) room.master = c.actor;
  room.players.set(c.actor, c);
  send(c, {
    ev: 'joined', created, actor: c.actor, master: room.master,
    room: { name: room.name, max: room.max, open: room.open, visible: room.visible, props: pairs(room.props), lobbyKeys: room.lobbyKeys, cleanup: room.cleanup },
    players: [...room.players.values()].map(player), cache: room.cache.map((e) => e.ev), owners: [...room.owners],
  });
  others(room, c, { ev: 'player', player: player(c) });
  pushList(room.app);
}

// Drops the cached events of these views (their instantiation and buffered RPCs) and their owners.
function drop(room, views) {
  room.cache = room.cache.filter((e) => !e.views.some((v) => views.has(v)));
  for (const v of views) room.owners.delete(v);
}

function leave(c) {
  const room = c.room;
  room.players.delete(c.actor);
  c.room = null;
  if (room.players.size === 0) {
    room.app.rooms.delete(room.name);
    return pushList(room.app);
  }
  if (room.cleanup) {
    const views = new Set();
    for (const e of room.cache) if (e.actor === c.actor && !e.global && e.ev.ev === 'inst') e.views.forEach((v) => views.add(v));
    room.cache = room.cache.filter((e) => e.actor !== c.actor || e.global);
    drop(room, views);
    for (const [v, owner] of room.owners) if (owner === c.actor) room.owners.delete(v);
  }
  if (room.master === c.actor) room.master = Math.min(...room.players.keys());
  all(room, { ev: 'gone', actor: c.actor, master: room.master });
  pushList(room.app);
}
