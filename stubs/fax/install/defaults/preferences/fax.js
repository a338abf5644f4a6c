pref("fax.portal.url", "http://localhost/");
pref("fax.scanner.enabled", true);
