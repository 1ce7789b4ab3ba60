window.goldlog=(window.goldlog||{});goldlog.Etag="cnaTEST";goldlog.stag=1;
