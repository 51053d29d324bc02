// Fills the RSS panel that a web part writes: getFile(id) works inside div 'DIVID' + id alone,
// reads the feed URL and the maximum number of items from its hidden rssUrl and rssCount divs,
// loads the feed and writes the RSS 2.0 channel into the chan_* divs. Feed text goes in as text.
function getFile(id) {
    var panel = document.getElementById('DIVID' + id);
    function div(name) { return panel.querySelector('#' + name); }
    function child(parent, name) {
        for (var i = 0; i < parent.children.length; i++) {
            if (parent.children[i].tagName === name) return parent.children[i];
        }
        return null;
    }
    function text(parent, name) {
        var element = child(parent, name);
        return element ? element.textContent : '';
    }
    function link(href, content) {
        var a = document.createElement('a');
        a.href = href;
        a.appendChild(content);
        return a;
    }
    var url = div('rssUrl').textContent;
    var count = parseInt(div('rssCount').textContent, 10);
    var request = new XMLHttpRequest();
    function fail() { div('errorMsg').textContent = 'The RSS feed ' + url + ' could not be loaded.'; }
    request.onerror = fail;
    request.onload = function () {
        var feed = request.status >= 200 && request.status < 300 ?
            new DOMParser().parseFromString(request.responseText, 'text/xml').documentElement : null;
        var channel = feed && feed.tagName === 'rss' ? child(feed, 'channel') : null;
        if (!channel) {
            fail();
            return;
        }
        div('chan_link').appendChild(link(text(channel, 'link'), document.createTextNode(text(channel, 'title'))));
        div('chan_description').textContent = text(channel, 'description');
        var image = child(channel, 'image');
        if (image) {
            var img = document.createElement('img');
            img.src = text(image, 'url');
            img.alt = text(image, 'title');
            div('chan_image_link').appendChild(link(text(image, 'link'), img));
        }
        var items = channel.getElementsByTagName('item');
        for (var i = 0; i < items.length && i < count; i++) {
            div('chan_items').appendChild(link(text(items[i], 'link'), document.createTextNode(text(items[i], 'title'))));
        }
        div('chan_pubDate').textContent = text(channel, 'pubDate');
        div('chan_copyright').textContent = text(channel, 'copyright');
    };
    request.open('GET', url);
    request.send();
}
