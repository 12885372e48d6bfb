/*
 * Holds two ASCII-armoured PGP public key blocks as string constants, one for the sandbox
 * environment and one for live, and turns either into a PgpKeyMessage when asked. Each getter
 * passes its text to AsciiArmourParser.GetMessage and casts the result. A block that parses to
 * some other non-null message type therefore throws InvalidCastException at that call, not when
 * the type loads. Nothing in this class caches the parsed key.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Platypatch
{
	/// <summary>
	/// The only state is the two readonly strings, which are set once when the type initializes.
	/// Both are private, so callers reach the keys only as parsed PgpKeyMessage objects through the
	/// two getters.
	/// </summary>
	internal static class PlatypatchRootKeys
	{
		/// <summary>
		/// The verbatim string keeps its line breaks, and its continuation lines start at column
		/// zero because any indentation would become part of the text. The armour layout needs the
		/// BEGIN and END lines, the blank line after the header part, and the closing line starting
		/// with '=' that carries the checksum. Changing any character of the body changes the key
		/// or breaks parsing, so replace the whole block rather than editing it.
		/// </summary>
		private static readonly string _sandboxKey =
			@"-----BEGIN PGP PUBLIC KEY BLOCK-----

mQENBFybl7IBCADZldgajZrF5IcwiwVUMrP6bcF2kY+MLj8uzfiUGzyZ3xvBeuOQ
M6r3SoCHyjMAUgwqiNKPQl0htApadjP8EsBHzxKnUnztSLKi5ElCg/k21+3P4Hmm
93BzSL7+XijbWQ2h58ph/lBeWxKbppjJ1yVsyiTA5IMqRxvLL7ZBDPa80AUtucwn
I2OWDK1hwJM3Km17Y01WizFVEFgUj+gCCp9feLWqHzRtrGNkiXoGHbq+699P8pU1
Q9CYoJi32uBKvnyu4vWI1xKRfWMxVe2uSwFD3u2uHUko78WdrYC2pecaHBZay/wo
pObPlDk5gsG9C/24zXBPkY1411Nkly/48tHrABEBAAG0VVBhcmFkb3ggSW50ZXJh
Y3RpdmUgRGlzdHJpYnV0aW9uIChSb290IEtleSAtIFNhbmRib3gpIDxkZXZvcHNA
cGFyYWRveGludGVyYWN0aXZlLmNvbT6JATgEEwEIACIFAlybl7ICGwMGCwkIBwMC
BhUIAgkKCwQWAgMBAh4BAheAAAoJEFwTZB+1aaRM5TQIALzuUzED3nCf47Ml2c0Y
YIl3YrzkPQDMcIhPHFiYx+1NOFuERh3zJhdh+biHyOYDvXMxkjUISgCjlXJMqOOP
jZJ0JsnChBK5oU/Z1vJHop9MHevcQBJ/Yp+d799oENQapEqnrah4uWCxYeMNmkRt
VIWiLjyzjWWeyIBLWUpK8uiFxPRXS6kf3KYOuarFZqaD1eM8ZyAIvmkvvMr8u6Ww
q6Mt3z71VGL5DlFxZ5EaJAyDgPR+P0r21vao4Vewwq3rJyL1mdNtyRWRQ1tRhb8L
w9FPGvHl4cu/7mynx0FFqvWsEqvsMLbFf1CmJKEa7iDQXGN1kwlPHt4OGbNR00cW
qCG5AQ0EXJuXsgEIAO4+z1FhrldR1e0ma9pdMIqXjhxPZFt/cGSwIbue2daE9jeN
4BlAKjBCl/8cboFkrmg3QxNoxOfX0owoIr5FpLxipnzFN9ebLVgQxcBdpNP4EDNx
8lEsjeupHDWj9hl9c1J5gZaxhNkcsBMgLINjEVCZHGdFl0pDLY6Hsvc6PHcYzJdR
BjnrCSmRY2zsfBk/owm/t0TJdlwZ+FtZNDZgwDobY7nrxTCzM1wQJdoVhfaHw12W
Xnr2zioWnV/c4nwDtbrI2OhtH7FzTeJQ1LKz7PNnl8Kf45hXcRTIUEUQlywi1IWN
8TDku2DjmLk4UXNJcyqJkAvQbqlYkebqkUb1IH0AEQEAAYkBHwQYAQgACQUCXJuX
sgIbDAAKCRBcE2QftWmkTFqvB/4xsigOAGtV+rAU16kac0CiGc/zQzsNMvdrDpuD
CZOi0hoIPq0VLHMY82eLW/oIxKswdf+WlEcwQZcdsicXjGBekbqTKYi/0yDe5bP9
mZ48IUooG95gBlVJVbAgfNqOv5wuFqvNBl0Rx8COWnGVlZQcATJTn9lfxIcM/yAW
HOSKdgeqPtIqfxy1l+K9TUa1fyvjpFZJ0M1Nct1Yp83QB9mG1DsYyevhOveB1S/b
dMejnRXrjo2JB0nYp3ZYJNuJspODbp8RH1kzXOxbPcPh4NiLbcWOQThqpw2r6tHW
cxZpEkEo8syTDrkCgm3u5nDo2RFTxMY298Gbpy9AkiSsvgMx
=3JRo
-----END PGP PUBLIC KEY BLOCK-----";

		/// <summary>
		/// Same layout as the sandbox block, except for one armour header line between BEGIN and
		/// the blank line, which the armour format allows before the body. GetLiveKey parses this
		/// field and GetSandboxKey the other, so swapping the two fields silently hands each
		/// environment the other's key.
		/// </summary>
		private static readonly string _liveKey =
			@"-----BEGIN PGP PUBLIC KEY BLOCK-----
Version: GnuPG v2

mQINBFkQVegBEADZkzB9+9K3wpnmvvbUHfEFP1LWKPGGxOdPac7tvmtILeaHO6YS
co/dJPh3S7c9IC0PeCoR/4+xioymVOy4VNTNHoZ2MbOujzrlsnvNHHKHaDdfKyJS
XlCxf+xo0201Y308sxrJqG3ul/DqzLXAjoXCckR6RSf7RFNjMvb45pszZ6IcO6jd
vV0y1a3ST0fLQlpZ8Y4tIu8QAkGfv8xzw/fgqynk1xLmNFLuZngbhKj8nmD2vwH2
9DEIoUxnzPB6ixM86IqQy9v15v48xOCGv9GXzXFknLzLQqUmE0nYgnynIgd23bOk
PWAHxr8DBVqMCfsTX4Y158olaNDnhV88te1Mr269yEO8XvBSlKAyPsZdwu6gIHzz
xP6YRRi/s8Sq3TK9iKL1ogyI492RPVFwXa3/Xrj0Dcyf3pkEMf7l3lkzBbWvD4OW
B0ZwDw9knrdP1qiS8R6/h/1e7viXrtdfwoPBzHTgqQ1gmiYtkthm0ui7is2uT6/x
gHhW238Yrpf1IZBUfEMFHvLskxIkYmDBMDEXevvzz3kw45+FzTfuEnCwaLJ19G7c
Zkg9xd6zOuhOfk9NDci6fXOC1eOZqqzZ8LLyqsFjd4tYM5jJJxYKeiuYxULq7Z3N
dmiEvyYvcxOmTrJTy7ONuAjmq3hYIgtkoodnNLfbqjC/TnKoWtZYySHIOQARAQAB
tEVQYXJhZG94IEludGVyYWN0aXZlIERpc3RyaWJ1dGlvbiAoUm9vdCBLZXkpIDxk
ZXZvcHNAcGFyYWRveHBsYXphLmNvbT6JAj4EEwECACgFAlkQVegCGwMFCQPCZwAG
CwkIBwMCBhUIAgkKCwQWAgMBAh4BAheAAAoJEHiKpW2Z1k4cSmYQALU9tgM/WDxU
f9gP3XXuV9tX3sp0badYQWtTUr9ZRXSsTxvGrJnAhA9Wbk3ZTvpYPWoUr4C0ahUe
q17P+wodgekrnB+JJjUEy3lD9VMxzQ1owSS5DPiCfSMzZ0g+WG+hUf3ZxhV20T+M
CYa6zkdcpILvX6TcbYRDnIRpHNzrNSfnX3j5wgHuBgDC4r6O89+Xop7b77Yf5n8E
SxZpHdeH5hCUUWVRqUtqO8525XoR/l/yMoVK5DL/3NXp7LPQaghYZSNv988U3xQo
XoR75KZSS3KQwiIwFuP1k1mBw1r8zA6WC/FGQ+pqRHd+USpKeJuzeH8UWZUdOcDJ
6Nj3jukcflr9GgbfkPSpBRh8utdJQ75vfhRzVC7oCER3EugWKlmdxR4Or+BG2lig
aHcCR8KfAJ6okwGx+9NqwP+q088P9JI9i3FXi6NmhNsX0e9rdAJiv6zs9mGlPbJz
qvVbFr/mTuB89Y1tYicwEYI4bEnamgqfvUCy0PyW0LmG46NZYVyZiX7fkyJIixi5
L3v7w80XHui+5vtcmh2HftspdOPpM4PchPYlbeUVsAeyPPJyJ9gbKRl9k8AK/i2m
PihzlJGy9GWc+wYJpT2iDUsVi6dcemFumfUEGZjH+VqL42Q+5TmCVz9xq5iWpZNw
VLgtfOCnWwLNSXEC/xEw4nqUHUGw4MWmuQINBFkQVegBEACnScHw5xQnapvH+euJ
91ISQkjiSkywY2GFBY4vaq1deJp5QsnIMSmoL3eSXalVkt1/VTNF1QA5k5KciZSk
NvtFJtUXZqmdpHeZGEUVFA61y8mO6RKFA3JTCZcEwS2ogqHTB0cokxwBp15dNJ2N
ITkFuOvVjSYL/F41g/F7RolL5bQ0Y35cfJOvooCt5fbE+F9qiPAEXggHG/iIp505
6y8P1sh2MvYAoaynpmdTKIgVf2VsgMLsRrktvy/2bCZ+RbXjiuXmY/y84hk/u+X7
rVpvoMTOzRAGOzjJuvnRc2HZ0On4ba/11onxEA/GLhcxOtR2RLAfETv40IhX9MNG
chakgTwNnBFCZCo+diRbWI68VSa7LkEfThExLGf+9GQyrLEwI6Ao1QbOlW87Q/uR
Oc+LdX6VgeMDVLoWKJD4Vs3ACSWnwXS4Lemn6DkqQMcMVmedtKfFsMZk07splwm3
avbghmee1LuvaPmuhOFf52DTv9+bj2Z1Sw7Mq6+oTUN7UIvq5Zz4UpioAsAc20g7
I0IJxNhcGiIdr6VOLC86PMwPF4W39niV+O3IZJrzKSOVnw1YvHD+J+XARUZNdySa
ezrH6RUdfKw6TeZcjANzYpSEq+FYflyNfZlotNxDN7B2nHaDKsVXLiTFBzor7u2j
YjdXmkWgLHkBcKz2Dhv6jkNkBQARAQABiQIlBBgBAgAPBQJZEFXoAhsMBQkDwmcA
AAoJEHiKpW2Z1k4c6kYQAIIYxlOIeUFl7U4rC6xitaEI6cWg95KiHQI0G7uqMdrI
4Pi+OEkQ3VUO7+VanXet5wh2phefN0sDt859r1DyzGvoQCSbEK6EAbeLvY5ia96v
P+ykQMR6Oo/i4sizePqjpIoNNSD5ycXoDfFngB7j8j+MVrs9m6Vef9In6Gf9z8xz
b26PPrHwLAn8PHoTwPA3S7a6cgOSqdzqS0a/ewxWxnAiVfbdv8WbZQZV+3T9hosl
nfOke06LWlCriIpadoseHOomVIP9id1BjOqD0syrhucs7cUwjHWlWFUDdvX9RU6g
xsmkhOqwkzuryePra273QTz9WXGq0Tq2fh/hRXjvKv3LHMOaK/Gzc712L9BDp/rF
fLyHWDQtPJuv+aw5wYEEN68pm5JU/SHskjwTiDoj8sRjtLqyV3/nMN8gJ5/Ufy1U
iRBIoXrmihmaneD0BPvvj0ncVRwq9rQ2jHLkGpkHKe952qaEnDTiEQfpm9GUnC/i
K5anx9Zd157Kv1fkX0KxoBC4sjZpsL8Yo1v+vtwkqyG6F2XqDaCpv28/nmIcUCh5
Ui2idLCLE/wgbPeMVEmc6/yerjdwxDrP+9U1NQ3gekz78gbBiX3yo/UXacRFUFwK
mJllPRME9AklXkNJmaTCrwUx3gH5gxt8QQgw/iWkiZTGqDs5J1+3VfMqGPEDWlyk
=FEWS
-----END PGP PUBLIC KEY BLOCK-----";

		/**
		 * Root key for the sandbox environment.
		 */
		public static PgpKeyMessage GetSandboxKey() => (PgpKeyMessage)AsciiArmourParser.GetMessage(_sandboxKey);

		/**
		 * Root key for the live environment.
		 */
		public static PgpKeyMessage GetLiveKey() => (PgpKeyMessage)AsciiArmourParser.GetMessage(_liveKey);
	}
}
