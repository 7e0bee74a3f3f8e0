/* The script of the administration pages (the "js" web method): the menu and the login form. The
   page's data (_sfdata: i18, pageName, ...) is written by the page handler before this script. */
(function () {
	"use strict";

	function request(method, url, body, done) {
		var xhr = new XMLHttpRequest();
		xhr.open(method, url, true);
		if (body !== null) {
			xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
		}
		xhr.onreadystatechange = function () {
			if (xhr.readyState === 4) {
				done(xhr.status, xhr.responseText ? JSON.parse(xhr.responseText) : null);
			}
		};
		xhr.send(body);
	}

	function show(element, visible) {
		if (element) {
			element.classList.toggle("hidden", !visible);
		}
	}

	/* RSA with PKCS #1 v1.5 padding over the hexadecimal key of the "publickey" web method, as
	   EncryptionProvider.AsymmetricDecryptString reads it: the cipher text in hexadecimal. */
	function encrypt(text, key) {
		if (text === "") {
			return "";
		}
		var modulus = BigInt("0x" + key.Modulus), exponent = BigInt("0x" + key.Exponent);
		var length = key.Modulus.length / 2, data = new TextEncoder().encode(text);
		var padding = new Uint8Array(length - 3 - data.length), i, hex = "";
		window.crypto.getRandomValues(padding);
		for (i = 0; i !== padding.length; i++) {
			while (padding[i] === 0) {
				padding[i] = Math.floor(Math.random() * 255) + 1;
			}
		}
		var block = "0002";
		padding.forEach(function (b) { block += (b < 16 ? "0" : "") + b.toString(16); });
		block += "00";
		data.forEach(function (b) { block += (b < 16 ? "0" : "") + b.toString(16); });
		var message = BigInt("0x" + block), result = 1n;
		while (exponent > 0n) {
			if (exponent & 1n) {
				result = result * message % modulus;
			}
			exponent >>= 1n;
			message = message * message % modulus;
		}
		hex = result.toString(16);
		while (hex.length < length * 2) {
			hex = "0" + hex;
		}
		return hex;
	}

	function initializeLogin() {
		var form = document.getElementById("loginForm");
		request("GET", "/wm/remember", null, function (status, data) {
			if (status === 200 && data) {
				document.getElementById("txtUsername").value = data.Username || "";
				document.getElementById("txtUsergroup").value = data.UsergroupName || "";
				document.getElementById("chkRememberMe").checked = !!data.Username;
				show(document.getElementById("loginUsergroupPanel"), data.ShowUsergroupName);
				show(document.getElementById("forgotPasswordDiv"), data.ShowForgotPassword);
			}
		});
		form.addEventListener("submit", function (e) {
			e.preventDefault();
			show(document.getElementById("loginFailed"), false);
			request("GET", "/wm/publickey", null, function (status, key) {
				if (status !== 200) {
					show(document.getElementById("loginFailed"), true);
					return;
				}
				var login = {
					UsergroupName: encrypt(document.getElementById("txtUsergroup").value, key),
					Username: encrypt(document.getElementById("txtUsername").value, key),
					Password: encrypt(document.getElementById("txtPassword").value, key),
					RememberMe: document.getElementById("chkRememberMe").checked
				};
				request("POST", "/wm/login", JSON.stringify(login), function (status) {
					if (status === 204) {
						window.location.href = "/home";
					} else {
						show(document.getElementById("loginFailed"), true);
					}
				});
			});
		});
	}

	function initializeMenu() {
		document.addEventListener("click", function (e) {
			var target = e.target.closest ? e.target.closest("[data-url], [data-sectionname], [data-lcid], [data-type], .dropdown-toggle") : null;
			if (!target) {
				return;
			}
			e.preventDefault();
			if (target.classList.contains("dropdown-toggle")) {
				target.parentNode.classList.toggle("open");
			} else if (target.hasAttribute("data-url")) {
				window.location.href = target.getAttribute("data-url");
			} else if (target.classList.contains("menu-section")) {
				var sectionName = target.getAttribute("data-sectionname");
				document.querySelectorAll(".submenu").forEach(function (submenu) {
					show(submenu, submenu.getAttribute("data-sectionname") === sectionName);
				});
			} else if (target.hasAttribute("data-lcid")) {
				request("GET", "/wm/changelanguage?lcid=" + target.getAttribute("data-lcid"), null, function () {
					window.location.reload();
				});
			} else if (target.getAttribute("data-type") === "3") {
				request("GET", "/wm/logout", null, function () {
					window.location.href = "/login";
				});
			}
		});
	}

	document.addEventListener("DOMContentLoaded", function () {
		initializeMenu();
		if (window._sfdata && _sfdata.pageName === "login") {
			initializeLogin();
		}
	});
}());
