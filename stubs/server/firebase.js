// Stand-in for Firebase's Realtime Database REST API: one in-memory JSON tree served as
// GET / PUT / POST (push under a generated key) / PATCH / DELETE on /firebase/<path>.json.
let root = null;
let lastPush = 0, pushSeq = 0;

// Keys ordered by time, as Firebase's push ids are: base-36 milliseconds and a counter.
function pushKey() {
  const now = Date.now();
  pushSeq = now === lastPush ? pushSeq + 1 : 0;
  lastPush = now;
  return '-' + now.toString(36).padStart(9, '0') + pushSeq.toString(36).padStart(4, '0');
}

// null and empty objects are absent, as in Firebase.
function prune(v) {
  if (v === null || typeof v !== 'object') return v;
  for (const k of Object.keys(v)) if ((v[k] = prune(v[k])) === null) delete v[k];
  return Object.keys(v).length ? v : null;
}

function get(path) {
  let node = root;
  for (const k of path) node = node && typeof node === 'object' && k in node ? node[k] : null;
  return node === undefined ? null : node;
}

function set(path, value) {
  if (!path.length) return void (root = prune(value));
  if (!root || typeof root !== 'object') root = {};
  let node = root;
  for (const k of path.slice(0, -1)) {
    if (!node[k] || typeof node[k] !== 'object') node[k] = {};
    node = node[k];
  }
  node[path[path.length - 1]] = value;
  root = prune(root);
}

function handle(req, res, body) {
  const url = new URL(req.url, 'http://x');
  const m = /^\/firebase\/(.*)\.json$/.exec(url.pathname);
  if (!m) return reply(res, 404, { error: 'path must end in .json' });
  const path = m[1].split('/').filter(Boolean).map(decodeURIComponent);
  let value = null;
  if (req.method !== 'GET' && req.method !== 'DELETE') {
    try { value = JSON.parse(body); } catch (e) { return reply(res, 400, { error: 'Invalid data; couldn\'t parse JSON object.' }); }
  }
  switch (req.method) {
    case 'GET': return reply(res, 200, get(path));
    case 'PUT': set(path, value); return reply(res, 200, value);
    case 'POST': { const name = pushKey(); set([...path, name], value); return reply(res, 200, { name }); }
    case 'PATCH':
      if (!value || typeof value !== 'object') return reply(res, 400, { error: 'PATCH needs an object' });
      for (const k of Object.keys(value)) set([...path, ...k.split('/').filter(Boolean)], value[k]);
      return reply(res, 200, value);
    case 'DELETE': set(path, null); return reply(res, 200, null);
    default: return reply(res, 405, { error: 'method not allowed' });
  }
}

function reply(res, status, value) {
  res.writeHead(status, { 'Content-Type': 'application/json' }).end(JSON.stringify(value));
}

exports.attach = (ctx) => ctx.route('/firebase/', (req, res) => {
  let body = '';
  req.setEncoding('utf8');
  req.on('data', (c) => { body += c; });
  req.on('end', () => handle(req, res, body));
});
