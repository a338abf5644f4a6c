user_pref("fax.sender.name", "Stand-in User");
user_pref("fax.sender.number", "+1 555 0100");
