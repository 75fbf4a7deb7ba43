// Stand-in for the PlayFab backend: the Client API calls the game makes (POST /Client/<ApiName>, PlayFab's JSON
// envelope, X-Authorization session tickets) and the game's CloudScript functions (CLOUDSCRIPT.md), answered from
// this module's own memory: accounts, sessions, user and read-only data, virtual currency "11", statistics, and one
// table round per shared group (a shuffled deck, the hands dealt from it, bets, settled results, the closing report,
// which also goes to the Firebase tree's "results" for the admin monitor).
// Title data, news, content files, the starting balance, the house fee and banned usernames come from playfab-data.json.
const fs = require('fs');
const path = require('path');
const http = require('http');
const crypto = require('crypto');

const data = JSON.parse(fs.readFileSync(path.join(__dirname, 'playfab-data.json'), 'utf8'));
const accounts = new Map(); // playfabId -> account
const byName = new Map();   // username -> account
const sessions = new Map(); // session ticket -> account
const groups = new Map();   // shared group id -> table round

class ApiError extends Error {
  constructor(error, message, code = 400) { super(message); this.error = error; this.code = code; }
}
const fail = (error, message, code) => { throw new ApiError(error, message, code); };
const hex = (n) => crypto.randomBytes(n).toString('hex').toUpperCase();
const record = (value) => ({ Value: String(value), LastUpdated: new Date().toISOString(), Permission: 'Private' });

// A bot plays for a disconnected player: the money at that moment is kept as "dc_money", which the next login
// compares with the money then (kept once between two logins, whatever rounds the bots play meanwhile).
function markDisconnected(acct) {
  if (acct.dcMarked) return;
  acct.dcMarked = true;
  setReadOnly(acct, 'dc_money', Math.floor(money(acct) / 100));
}
function account(id) {
  return accounts.get(id) || fail('AccountNotFound', 'Account not found: ' + id);
}
function session(acct) {
  const ticket = acct.id + '-' + hex(16);
  sessions.set(ticket, acct);
  return ticket;
}
function pick(map, keys) {
  const out = {};
  for (const k of Object.keys(map)) if (!keys || keys.includes(k)) out[k] = map[k];
  return out;
}
const money = (acct) => acct.currency['11'];
const stat = (acct, name) => (acct.stats[name] || 0);
const setReadOnly = (acct, key, value) => { acct.readOnly[key] = record(value); };
const readInt = (acct, key, fallback) => { const r = acct.readOnly[key] || acct.userData[key]; return r ? Number(r.Value) || 0 : fallback; };

// ---------------------------------------------------------------- cards (the rules of PhoToolCalCard)
// A card is 0..51: suit (main) = card / 13, rank (sub) = card % 13 with 0 = ace ... 12 = king.
const main = (c) => Math.floor(c / 13);
const sub = (c) => c % 13;
const points = (c) => (sub(c) + 1 >= 10 ? 0 : sub(c) + 1);
const highA = (s) => (s === 0 ? 13 : s);
const suitRank = (m) => [4, 3, 2, 1][m] || 0;
const isRun = (a, b, c, max) => max - 1 === (a + b + c) / 3;

// -> { value (ranking: higher wins, equal draws), score (points 0..9), type, deng (multiplier) }
function evaluate(cards) {
  if (cards.length < 2) return { value: 0, score: 0, type: 'none', deng: 0 };
  const subs = cards.map(sub), mains = cards.map(main);
  const score = cards.reduce((s, c) => s + points(c), 0) % 10;
  const sameSuit = mains.every((m) => m === mains[0]);
  if (cards.length === 2) {
    const deng = sameSuit || subs[0] === subs[1] ? 2 : 1;
    if (score >= 8) return { value: 10000 + score * 10, score, type: 'pok', deng };
    return { value: score * 10, score, type: score === 0 ? 'bod' : 'none', deng };
  }
  const maxHigh = Math.max(...subs.map(highA)), maxLow = Math.max(...subs);
  const runHigh = isRun(...subs.map(highA), maxHigh), runLow = isRun(...subs, maxLow);
  const runMax = runLow ? maxLow : runHigh ? maxHigh : 0;
  const bestSuitOf = (rank) => Math.max(...cards.map((c) => (sub(c) === rank ? suitRank(main(c)) : 0)));
  if (subs.every((s) => s === subs[0])) return { value: 9000 + score * 10, score, type: 'tong', deng: 5 };
  if (sameSuit && (runHigh || runLow)) return { value: 8000 + runMax * 10 + suitRank(mains[0]), score, type: 'straight', deng: 4 };
  if (subs.every((s) => s >= 10 && s <= 12)) return { value: 7000 + maxHigh * 10 + bestSuitOf(maxHigh), score, type: 'sean', deng: 3 };
  if ((runHigh || runLow) && runMax !== 12) return { value: 6000 + runMax * 10 + bestSuitOf(runMax), score, type: 'reang', deng: 3 };
  return { value: score === 0 ? -1 : score * 10, score, type: score === 0 ? 'bod' : 'none', deng: sameSuit ? 3 : 1 };
}
const handJson = (cards) => ({ ...evaluate(cards), Hand1: cards[0] ?? -2, Hand2: cards[1] ?? -2, Hand3: cards[2] ?? -2 });

// ---------------------------------------------------------------- table rounds
// A hand id is "<playfabId>_<handNo>"; each player's account points at the group of its current round.
const ownerOf = (hand) => account(String(hand).split('_')[0]);
const handNo = (hand) => Number(String(hand).split('_')[1]);

function openGroup(room) {
  const deck = [...Array(52).keys()];
  for (let i = deck.length - 1; i > 0; i--) { const j = crypto.randomInt(i + 1); [deck[i], deck[j]] = [deck[j], deck[i]]; }
  const g = { id: 'G' + hex(8), room, deck, hands: {}, results: {}, dealer: null, report: null, statsDone: new Set() };
  groups.set(g.id, g);
  return g;
}
function group(id) { return groups.get(id) || fail('InvalidSharedGroupId', 'Shared group not found: ' + id); }
function join(g, hand) {
  const acct = ownerOf(hand);
  acct.group = g.id;
  if (!g.hands[hand]) g.hands[hand] = [];
  return g.hands[hand];
}
function groupOfHand(hand) {
  const g = groups.get(ownerOf(hand).group);
  return g && g.hands[hand] ? g : fail('InvalidSharedGroupId', 'Hand is in no open group: ' + hand);
}
// Deals from the group's deck until the hand holds n cards; the cards are mirrored to read-only Hand<k>_<handNo>.
function deal(g, hand, n) {
  const cards = join(g, hand);
  while (cards.length < n) {
    if (!g.deck.length) fail('DeckEmpty', 'No cards left in group ' + g.id);
    cards.push(g.deck.pop());
    setReadOnly(ownerOf(hand), `Hand${cards.length}_${handNo(hand)}`, cards[cards.length - 1]);
  }
  return cards;
}
function dealerHand(g, dealerId) {
  const hand = Object.keys(g.hands).find((h) => h.split('_')[0] === dealerId);
  return hand || fail('InvalidParams', 'Dealer has no hand in group ' + g.id);
}
// Pok hands, and hands of two cards scoring 3 or less (they always draw), packed as comma-joined lists.
function whoPok(g, hands) {
  const pok = [], lower = [];
  for (const h of hands) {
    const cards = g.hands[h] || [], v = evaluate(cards);
    if (v.type === 'pok') pok.push(h);
    else if (cards.length === 2 && v.score <= 3) lower.push(h);
  }
  return { PokList: pok.join(','), LowerList: lower.join(',') };
}

// Settles one player hand against the dealer once (a repeated call returns the same entry). The loser pays the bet
// times the winner's deng, at most the loser's balance; the winner gives the house fee (exp) out of it.
function settle(g, dealerId, hand) {
  if (g.results[hand]) return g.results[hand];
  const dh = dealerHand(g, dealerId);
  if (dh === hand) fail('InvalidParams', 'The dealer is not settled against itself');
  const dc = g.hands[dh], pc = g.hands[hand] || [];
  if (dc.length < 2 || pc.length < 2) fail('InvalidParams', 'Hand not dealt: ' + (dc.length < 2 ? dh : hand));
  g.dealer = dealerId;
  const dealer = account(dealerId), client = ownerOf(hand);
  const d = evaluate(dc), p = evaluate(pc);
  const stake = Math.max(0, Math.floor(client.bet || 0)) * 100;
  const win = p.value > d.value ? 2 : p.value < d.value ? 1 : 0;
  const [winner, loser] = win === 2 ? [client, dealer] : [dealer, client];
  const amount = win ? Math.min(stake * (win === 2 ? p.deng : d.deng), money(loser)) : 0;
  const exp = Math.floor(amount * (data.fee_percent || 0) / 100);
  winner.currency['11'] += amount - exp;
  loser.currency['11'] -= amount;
  return (g.results[hand] = { pfid: hand, win, amount, exp, bal1: money(client), bal2: money(dealer), client_hand: handJson(pc), stake });
}
const net = (r, forDealer) => (r.win === 0 ? 0 : (r.win === 2) !== forDealer ? r.amount - r.exp : -r.amount);

function closeRound(g, session, port) {
  if (g.report) return g.report;
  if (g.dealer) for (const h of Object.keys(g.hands)) if (g.hands[h].length >= 2 && !h.startsWith(g.dealer + '_')) settle(g, g.dealer, h);
  const results = Object.values(g.results);
  const player = Object.keys(g.hands).filter((h) => g.hands[h].length >= 2).map((h) => {
    const cards = g.hands[h], v = evaluate(cards), isDealer = g.dealer && h.startsWith(g.dealer + '_'), r = g.results[h];
    return {
      playfab_id: h.split('_')[0], hand: handNo(h), card_1: cards[0] ?? -2, card_2: cards[1] ?? -2, card_3: cards[2] ?? -2,
      score: v.score, deng: v.deng, type: v.type,
      bet: isDealer ? results.reduce((s, x) => s + x.stake, 0) : r ? r.stake : 0,
      money: isDealer ? results.reduce((s, x) => s + net(x, true), 0) : r ? net(r, false) : 0,
      balance: money(ownerOf(h)),
    };
  });
  g.report = { game_id: session || g.id, server_time: new Date().toISOString(), player };
  // The report also goes to the Firebase tree's "results", where the admin monitor reads it.
  const req = http.request({ host: '127.0.0.1', port, method: 'POST', path: '/firebase/results.json' }, (r) => r.resume());
  req.on('error', () => {});
  req.end(JSON.stringify(g.report));
  return g.report;
}

// ---------------------------------------------------------------- CloudScript: (args, caller, request) -> result
const TYPES = ['pok', 'tong', 'straight', 'sean', 'reang'];
const cloudScript = {
  NewAccount(a, me) {
    setReadOnly(me, 'telephone', a.telephone || '');
    for (const k of [...TYPES, 'play_time']) if (!me.readOnly[k]) setReadOnly(me, k, 0);
    if (!('exp' in me.stats)) me.stats.exp = 0;
    return { created: true };
  },
  // The PIN of the 6-digit build: the first Login after NewAccount sets it, later ones must match it.
  Login(a, me) {
    if (a.id !== me.id || !a.password) return { login: false };
    if (me.pin === undefined) me.pin = String(a.password);
    return { login: me.pin === String(a.password) };
  },
  SetTag(a, me) { if (a.tag && !me.tags.includes(a.tag)) me.tags.push(a.tag); return { tags: me.tags }; },
  GetPlayerData(a) {
    const p = account(a.PlayFabId);
    return { PlayFabId: p.id, Username: p.username, DisplayName: p.displayName, money: money(p), exp: stat(p, 'exp'),
      ReadOnly: Object.fromEntries(Object.entries(p.readOnly).map(([k, r]) => [k, r.Value])) };
  },

  OpenRoom(a, me) {
    const g = openGroup(a.room_index);
    if (a.PlayerList) for (const h of a.PlayerList) join(g, h);
    else me.group = g.id;
    return { id: g.id };
  },
  ClearHand(a) {
    const g = groupOfHand(a.hand), acct = ownerOf(a.hand);
    g.hands[a.hand] = [];
    for (const k of [1, 2, 3]) setReadOnly(acct, `Hand${k}_${handNo(a.hand)}`, -2);
    acct.clearedAt = a.time;
    return { hand: a.hand };
  },
  SetBetGroup(a) {
    (a.playerList || []).forEach((id, i) => { account(id).bet = Math.max(0, Number(a.bet[i]) || 0); });
    return { count: (a.playerList || []).length };
  },
  DealCardOne(a) { const g = group(a.SharedGroupId); deal(g, a.player, 2); return whoPok(g, [a.player]); },
  WhoPok(a) {
    const g = group(a.SharedGroupId);
    for (const h of Object.keys(g.hands)) deal(g, h, 2);
    return whoPok(g, Object.keys(g.hands));
  },
  CurrentHand(a, me) {
    const g = groups.get(me.group);
    return handJson((g && g.hands[`${me.id}_${a.index}`]) || []);
  },
  Bot_ShouldICall3RdCard(a) {
    const acct = ownerOf(a.player_id);
    markDisconnected(acct);
    const cards = groupOfHand(a.player_id).hands[a.player_id], v = evaluate(cards);
    if (cards.length !== 2 || v.type === 'pok') return { Call3rdCard: false };
    const limit = v.deng > 1 ? readInt(acct, 'bot_call2', 3) : readInt(acct, 'bot_call', 3);
    return { Call3rdCard: v.score <= limit || v.score <= 3 };
  },
  Bot_ShouldTest3Card(a) {
    const acct = account(a.player_id);
    markDisconnected(acct);
    const g = group(acct.group), v = evaluate(g.hands[dealerHand(g, acct.id)]);
    const on = acct.userData.bot_test_3 && acct.userData.bot_test_3.Value.toLowerCase() === 'true';
    return { test: !!on && v.score >= readInt(acct, 'bot_test_3_call', 4) };
  },
  CallCardGroup(a) {
    const g = group(a.SharedGroupId), dealt = [];
    for (const h of a.PlayerList || []) if ((g.hands[h] || []).length === 2) { deal(g, h, 3); dealt.push(h); }
    return { dealt };
  },
  GetResult(a) {
    const list = a.playerList || [];
    const g = list.length ? groupOfHand(list[0]) : group(account(a.dealer).group);
    const result = list.map((h) => { const { stake, ...r } = settle(g, a.dealer, h); return r; });
    return { result, dealer_hand: handJson(g.hands[dealerHand(g, a.dealer)]), dealer_bal: money(account(a.dealer)) };
  },
  aaaa(a) {
    const g = group(a.SharedGroupId);
    if (!g.dealer) fail('InvalidParams', 'No result yet in group ' + g.id);
    return { hand: handJson(g.hands[dealerHand(g, g.dealer)]), balance: money(account(g.dealer)) };
  },
  // The table sends the dealer's playfab id under this name; a group id is taken too.
  bbbb(a) {
    const g = groups.get(a.SharedGroupId) || group(account(a.SharedGroupId).group);
    const dealer = groups.has(a.SharedGroupId) ? g.dealer : a.SharedGroupId;
    return { data: handJson(g.hands[dealerHand(g, dealer)]) };
  },
  GetCurrentMoney(a) { return { money: money(account(a.playfab_id)) }; },
  CloseRoom(a, me, req) { return closeRound(group(a.SharedGroupId), a.session, req.socket.localPort); },
  // Counts the player's hand types and adds the stakes to "exp", from this server's report of the player's last
  // closed round (once per round and player).
  UpdateMyStat(a) {
    const id = a.player && a.player[0] && a.player[0].playfab_id, acct = account(id);
    const g = [...groups.values()].reverse().find((x) => x.report && !x.statsDone.has(id) && x.report.player.some((p) => p.playfab_id === id));
    if (!g) return { updated: false };
    g.statsDone.add(id);
    for (const p of g.report.player.filter((x) => x.playfab_id === id)) {
      if (TYPES.includes(p.type)) setReadOnly(acct, p.type, readInt(acct, p.type, 0) + 1);
      acct.stats.exp = stat(acct, 'exp') + p.bet;
    }
    return { updated: true };
  },
  UpdatePlayTime(a) {
    for (const id of a.player_ids || []) {
      const acct = account(id), r = acct.readOnly.play_time;
      setReadOnly(acct, 'play_time', Math.round(((r ? Number(r.Value) : 0) + (Number(a.play_time) || 0)) * 100) / 100);
    }
    return { count: (a.player_ids || []).length };
  },
  SaveDCPlayer(a) { const acct = account(a.player_id); setReadOnly(acct, 'dc_money', Math.floor(money(acct) / 100)); return { dc_money: Math.floor(money(acct) / 100) }; },

  // The older table (WriteEvent.cs): one hand per player, "<playfabId>_1".
  SetBet(a, me) { me.bet = Math.max(0, Number(a.Bet) || 0); return { bet: me.bet }; },
  CurrentScore(a, me) { const { value, score, type, deng } = cloudScript.CurrentHand(a, me); return { value, score, type, deng }; },
  DealCard(a) {
    const g = group(a.SharedGroupId), hands = (a.PlayerList || []).map((p) => (String(p).includes('_') ? p : p + '_1'));
    for (const h of hands) { g.hands[h] = []; deal(g, h, 2); }
    return whoPok(g, hands);
  },
  UpdateDealerHand(a) { const acct = account(a.player_id), g = group(acct.group); g.dealer = acct.id; return handJson(g.hands[dealerHand(g, acct.id)]); },
  CallCard(a) { const g = group(a.SharedGroupId); return handJson(deal(g, a.player_id, 3)); },
  Result(a) {
    const hand = a.player2_id + '_1', r = settle(groupOfHand(hand), a.player1_id, hand);
    return { result: r.win === 2 ? 'win' : r.win === 1 ? 'lose' : 'tie' };
  },
};

// ---------------------------------------------------------------- Client API: (body, caller, request) -> data
function login(acct, params) {
  const p = params || {}, out = {};
  if (p.GetUserAccountInfo) out.AccountInfo = accountInfo(acct);
  if (p.GetUserVirtualCurrency) out.UserVirtualCurrency = { ...acct.currency };
  if (p.GetPlayerStatistics) out.PlayerStatistics = statistics(acct);
  if (p.GetUserReadOnlyData) out.UserReadOnlyData = pick(acct.readOnly, p.UserReadOnlyDataKeys);
  if (p.GetUserData) out.UserData = pick(acct.userData, p.UserDataKeys);
  if (p.GetTitleData) out.TitleData = pick(data.title_data, p.TitleDataKeys);
  return { PlayFabId: acct.id, SessionTicket: session(acct), NewlyCreated: false, InfoResultPayload: out };
}
const banned = (acct) => (data.banned || []).includes(acct.username);
const accountInfo = (acct) => ({ PlayFabId: acct.id, Username: acct.username, TitleInfo: { DisplayName: acct.displayName, isBanned: banned(acct) } });
const statistics = (acct, names) => Object.keys(acct.stats).filter((n) => !names || names.includes(n))
  .map((n) => ({ StatisticName: n, Value: acct.stats[n], Version: 0 }));
const target = (b, me) => (b.PlayFabId ? account(b.PlayFabId) : b.Username ? byName.get(b.Username) || fail('AccountNotFound', 'User not found') : me);

const api = {
  RegisterPlayFabUser(b) {
    const name = String(b.Username || '');
    if (name.length < 3 || name.length > 20) fail('InvalidUsername', 'Username must be between 3 and 20 characters');
    if (String(b.Password || '').length < 6) fail('InvalidPassword', 'Password must be between 6 and 100 characters');
    if (b.RequireBothUsernameAndEmail !== false && !b.Email) fail('InvalidEmailAddress', 'Email address is required');
    if (byName.has(name)) fail('UsernameNotAvailable', 'Username not available');
    const acct = { id: hex(8), username: name, password: b.Password, email: b.Email || null, displayName: null,
      currency: { ...data.starting_balance }, stats: {}, userData: {}, readOnly: {}, tags: [], bet: 0, group: null };
    accounts.set(acct.id, acct);
    byName.set(name, acct);
    return { PlayFabId: acct.id, SessionTicket: session(acct), Username: name };
  },
  LoginWithPlayFab(b) {
    const acct = byName.get(b.Username) || fail('AccountNotFound', 'User not found');
    if (acct.password !== b.Password) fail('InvalidUsernameOrPassword', 'Invalid username or password');
    if (banned(acct)) fail('AccountBanned', 'The account making this request is currently banned');
    acct.dcMarked = false;
    return login(acct, b.InfoRequestParameters);
  },
  UpdateUserTitleDisplayName(b, me) {
    const name = String(b.DisplayName || '');
    if (name.length < 3 || name.length > 25) fail('InvalidParams', 'DisplayName must be between 3 and 25 characters');
    for (const other of accounts.values()) if (other !== me && other.displayName === name) fail('NameNotAvailable', 'Name not available');
    me.displayName = name;
    return { DisplayName: name };
  },
  GetAccountInfo(b, me) { return { AccountInfo: accountInfo(target(b, me)) }; },
  GetUserData(b, me) { return { Data: pick(target(b, me).userData, b.Keys), DataVersion: 0 }; },
  GetUserReadOnlyData(b, me) { return { Data: pick(target(b, me).readOnly, b.Keys), DataVersion: 0 }; },
  UpdateUserData(b, me) {
    for (const [k, v] of Object.entries(b.Data || {})) me.userData[k] = record(v);
    for (const k of b.KeysToRemove || []) delete me.userData[k];
    return { DataVersion: 0 };
  },
  GetUserInventory(b, me) { return { Inventory: [], VirtualCurrency: { ...me.currency } }; },
  GetPlayerStatistics(b, me) { return { Statistics: statistics(me, b.StatisticNames) }; },
  GetTitleNews(b) {
    return { News: (data.news || []).slice(0, b.Count || 10).map((n, i) => ({ NewsId: String(i + 1), Timestamp: new Date().toISOString(), ...n })) };
  },
  GetContentDownloadUrl(b, me, req) {
    if (!(data.content || {})[b.Key]) fail('ContentNotFound', 'Content not found: ' + b.Key);
    return { URL: `http://127.0.0.1:${req.socket.localPort}/PlayFabContent/${encodeURIComponent(b.Key)}` };
  },
  ExecuteCloudScript(b, me, req) {
    const fn = cloudScript[b.FunctionName];
    const out = { FunctionName: b.FunctionName, Revision: 1, Logs: [], FunctionResult: null };
    if (!fn) return { ...out, Error: { Error: 'CloudScriptNotFound', Message: 'No function named ' + b.FunctionName } };
    try {
      out.FunctionResult = fn(b.FunctionParameter || {}, me, req) ?? null;
    } catch (e) {
      console.error(`playfab: ${b.FunctionName}: ${e.message}`);
      out.Error = { Error: 'JavascriptException', Message: e.message };
    }
    return out;
  },
};
const OPEN = ['RegisterPlayFabUser', 'LoginWithPlayFab'];

function handle(req, res, body) {
  const name = req.url.slice('/Client/'.length).split('?')[0];
  let status = 200, out;
  try {
    if (req.method !== 'POST' || !api[name]) fail('APINotFound', 'No client API ' + name, 404);
    const me = sessions.get(req.headers['x-authorization']);
    if (!me && !OPEN.includes(name)) fail('NotAuthenticated', 'Must be logged in to call this method', 401);
    out = { code: 200, status: 'OK', data: api[name](body ? JSON.parse(body) : {}, me, req) };
  } catch (e) {
    const err = e instanceof ApiError ? e : new ApiError(e instanceof SyntaxError ? 'InvalidParams' : 'InternalServerError', e.message, e instanceof SyntaxError ? 400 : 500);
    status = err.code;
    out = { code: status, status: http.STATUS_CODES[status], error: err.error, errorMessage: err.message };
  }
  res.writeHead(status, { 'Content-Type': 'application/json' }).end(JSON.stringify(out));
}

exports.attach = (ctx) => {
  ctx.route('/Client/', (req, res) => {
    let body = '';
    req.setEncoding('utf8');
    req.on('data', (c) => { body += c; });
    req.on('end', () => handle(req, res, body));
  });
  ctx.route('/PlayFabContent/', (req, res) => {
    const file = (data.content || {})[decodeURIComponent(req.url.slice('/PlayFabContent/'.length))];
    if (!file) return res.writeHead(404).end();
    res.writeHead(200, { 'Content-Type': file.type }).end(Buffer.from(file.base64, 'base64'));
  });
};
