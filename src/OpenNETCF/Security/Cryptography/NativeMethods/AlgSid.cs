/*
 * Groups named unsigned integer identifiers for cryptographic algorithm kinds, one set of
 * constants per algorithm family. Each value is a const, so callers compile the number in
 * directly.
 */
using System;

namespace OpenNETCF.Security.Cryptography.NativeMethods
{
	/// <summary>
	/// Marked as not CLS-compliant because all its public members are uint.
	/// </summary>
	[CLSCompliant(false)]
	public class AlgSid
	{
		/// <summary>
		/// The values are unique only within a family: ANY, RSA_ANY and DSS_ANY are all 0, and DES,
		/// RC4 and MD2 all share 1, so a value means nothing without knowing its family.
		/// </summary>
		public const uint ANY = 0;

		public const uint RSA_ANY = 0;
		public const uint RSA_PKCS = 1;
		public const uint RSA_MSATWORK = 2;
		public const uint RSA_ENTRUST = 3;
		public const uint RSA_PGP = 4;

		public const uint DSS_ANY = 0;
		public const uint DSS_PKCS = 1;
		public const uint DSS_DMS = 2;

		public const uint DES = 1;
		public const uint TRIP_DES = 3;
		public const uint DESX = 4;
		public const uint IDEA = 5;
		public const uint CAST = 6;
		public const uint SAFERSK64 = 7;
		public const uint SAFERSK128 = 8;
		public const uint TRIP_DES_112 = 9;
		public const uint CYLINK_MEK = 12;
		public const uint RC5 = 13;
		public const uint AES_128 = 14;
		public const uint AES_192 = 15;
		public const uint AES_256 = 16;
		public const uint AES = 17;
		public const uint SKIPJACK = 10;
		public const uint TEK = 11;

		/// <summary>
		/// RC2 and SEAL share the value 2.
		/// </summary>
		public const uint RC2 = 2;
		public const uint RC4 = 1;
		public const uint SEAL = 2;

		public const uint DH_SANDF = 1;
		public const uint DH_EPHEM = 2;
		public const uint AGREED_KEY_ANY = 3;

		public const uint KEA = 4;

		public const uint MD2 = 1;
		public const uint MD4 = 2;
		public const uint MD5 = 3;
		public const uint SHA = 4;
		/// <summary>
		/// SHA and SHA1 are two names for the same value, 4.
		/// </summary>
		public const uint SHA1 = 4;
		public const uint MAC = 5;
		public const uint RIPEMD = 6;
		public const uint RIPEMD160 = 7;
		public const uint SSL3SHAMD5 = 8;
		public const uint HMAC = 9;
		public const uint TLS1PRF = 10;
		public const uint HASH_REPLACE_OWF = 11;
		public const uint SHA_256 = 12;
		public const uint SHA_384 = 13;
		public const uint SHA_512 = 14;

		public const uint SSL3_MASTER = 1;
		public const uint SCHANNEL_MASTER_HASH = 2;
		public const uint SCHANNEL_MAC_KEY = 3;
		public const uint PCT1_MASTER = 4;
		public const uint SSL2_MASTER = 5;
		public const uint TLS1_MASTER = 6;
		public const uint SCHANNEL_ENC_KEY = 7;

		public const uint EXAMPLE = 80;
	}	// end of class
}	// end of namespace
