// Starts the page host on the example page and loads what it serves into jsdom, scripts run,
// so that the parts' own stylesheet and script fill their panels from example/feed.xml.
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { spawn } = require('node:child_process');
const net = require('node:net');
const path = require('node:path');
const { JSDOM } = require('jsdom');

const root = path.join(__dirname, '..');
let host, page;

before(async () => {
    const server = net.createServer().listen(0, '127.0.0.1');
    await new Promise((resolve) => server.on('listening', resolve));
    const port = server.address().port;
    await new Promise((resolve) => server.close(resolve));
    host = spawn('mono', [path.join(root, 'example/bin/Host.exe'), `http://127.0.0.1:${port}/`, path.join(root, 'example')],
        { stdio: ['ignore', 'pipe', 'inherit'] });
    await new Promise((resolve) => host.stdout.on('data', resolve));
    page = `http://127.0.0.1:${port}/default.aspx`;
});

after(() => host.kill());

const options = { runScripts: 'dangerously', resources: 'usable' };

async function waitFor(check) {
    for (let i = 0; i < 100 && !check(); i++) await new Promise((resolve) => setTimeout(resolve, 50));
    return check();
}

test('both parts fill their panels from the feed, up to their counts', async () => {
    const { window } = await JSDOM.fromURL(page, options);
    for (const [id, items] of [['clientSide', 2], ['custom', 3]]) {
        const panel = window.document.getElementById('DIVID' + id);
        assert.ok(await waitFor(() => panel.querySelector('#chan_items a')), id);
        const channel = panel.querySelector('#chan_link a');
        assert.strictEqual(channel.textContent, 'Example Team News');
        assert.strictEqual(channel.href, 'https://example.org/news/');
        const links = panel.querySelectorAll('#chan_items a');
        assert.strictEqual(links.length, items, id);
        assert.strictEqual(links[0].textContent, 'Release 2.0 is out');
        assert.strictEqual(panel.querySelector('#chan_description').textContent, 'News from the example team & its projects');
        assert.ok(panel.querySelector('#chan_image_link a img'));
        assert.strictEqual(panel.querySelector('#chan_copyright').textContent, 'Copyright 2026 Example Team');
    }
    window.close();
});

test('a feed that cannot be had gives a message naming its URL', async () => {
    const html = (await (await fetch(page)).text()).replace(/>feed\.xml</g, '>missing.xml<');
    const { window } = new JSDOM(html, { ...options, url: page });
    const panel = window.document.getElementById('DIVIDcustom');
    assert.ok(await waitFor(() => panel.querySelector('#errorMsg').textContent));
    assert.match(panel.querySelector('#errorMsg').textContent, /missing\.xml/);
    assert.strictEqual(panel.querySelector('#chan_items').children.length, 0);
    window.close();
});
