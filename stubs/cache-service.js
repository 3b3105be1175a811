// Stand-in for the cache service (a Node service in front of Redis), which can't be had here.
// POST /uploadTypeData {type, key, value}: keeps each post's records (value, a JSON array) under key and type,
// and answers a NodeResponse. GET /data?key=K&type=T lets a check read back the posts held: [[records], ...].
// Port: CACHE_SERVICE_PORT, default 8090 (CACHE_SERVICE_URL in App.config).
const http = require('http');
const store = {};

function answer(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify(body));
}

http.createServer((req, res) => {
  const url = new URL(req.url, 'http://localhost');
  if (req.method === 'GET' && url.pathname === '/data') {
    const held = store[url.searchParams.get('key')] || {};
    return answer(res, 200, held[url.searchParams.get('type')] || []);
  }
  if (req.method !== 'POST' || url.pathname !== '/uploadTypeData') {
    return answer(res, 404, { isSuccess: false, code: 'e-104', message: 'not found' });
  }
  let body = '';
  req.on('data', (chunk) => { body += chunk; });
  req.on('end', () => {
    let request, records;
    try {
      request = JSON.parse(body);
      records = JSON.parse(request.value);
    } catch (e) {
      return answer(res, 200, { isSuccess: false, code: 'e-101', message: 'body or value is not JSON' });
    }
    if (typeof request.type !== 'string' || typeof request.key !== 'string' || !Array.isArray(records)) {
      return answer(res, 200, { isSuccess: false, code: 'e-102', message: 'type, key and a value holding a JSON array are expected' });
    }
    const held = (store[request.key] = store[request.key] || {});
    (held[request.type] = held[request.type] || []).push(records);
    answer(res, 200, { isSuccess: true, code: 's-101', message: records.length + ' records saved' });
  });
}).listen(Number(process.env.CACHE_SERVICE_PORT || 8090), '127.0.0.1');
