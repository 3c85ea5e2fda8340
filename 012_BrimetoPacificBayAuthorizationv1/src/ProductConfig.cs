/*
 * Loads product definitions (a name, a GUID and byte-numbered features) from an XML stream and
 * checks a Base64 authorization key against one of them. ProductConfigReader walks the products,
 * product and features subtrees in turn, each step returning false to abort, and fills a
 * ProductConfig whose two dictionaries map features by id and by name.
 * ValidateAuthorization.Validate RSA-decrypts the key and dispatches on its leading version byte
 * to ValidateV1. ValidateV1 checks a DSA signature over the product ID, app ID and app name, then
 * reads the limit and feature ids into a ValidatedInfo, keeping only features the ProductConfig
 * defines. A ProductConfig with its ProductID set must therefore be read before Validate is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;



namespace Brimeto.PacificBay.Authorization.v1
{
	/// <summary>
	/// One product's definition; the reader adds each feature to both dictionaries, so every
	/// id-name pair appears in each direction.
	/// </summary>
	public class ProductConfig
	{
		#region Instance Member Variables

		private		String		mProductName;
		/// <summary>
		/// Nullable so a missing id attribute stays null; ProductRead rejects such a product, and
		/// ValidateV1 reads .Value from it.
		/// </summary>
		private		Guid?		mProductID;
		private		Dictionary<Byte,String>		mFeaturesByID;
		private		Dictionary<String,Byte>		mFeaturesByName;

		#endregion

		#region Constructor

		public ProductConfig()
		{
			this.FeaturesByID = new Dictionary<byte, string>();
			this.FeaturesByName = new Dictionary<string, byte>();
		}

		#endregion

		#region Instance Properties

		public String ProductName
		{
			get { return mProductName; }
			set { mProductName = value; }
		}
		
		public Guid? ProductID
		{
			get { return mProductID; }
			set { mProductID = value; }
		}
		
		public Dictionary<Byte, String> FeaturesByID
		{
			get { return mFeaturesByID; }
			private set { mFeaturesByID = value; }
		}
		
		public Dictionary<String, Byte> FeaturesByName
		{
			get { return mFeaturesByName; }
			private set { mFeaturesByName = value; }
		}
		
		#endregion
	}
}



namespace Brimeto.PacificBay.Authorization.v1
{
	/// <summary>
	/// Only reads from the stream it is given; nothing here closes or rewinds it.
	/// </summary>
	public class ProductConfigReader
	{
		#region Instance Member Variables

		private		Stream				mStream;

		#endregion

		#region Constructor

		public ProductConfigReader(Stream stream)
		{
			mStream = stream;
		}

		#endregion

		#region Instance Methods

		public Boolean Read(out ProductConfig productConfig)
		{
			return this.Read(null, out productConfig);
		}

		/// <summary>
		/// Also returns true with productConfig null when there is no products element, or when
		/// desiredProductName matches no product, so callers must check for null as well as the
		/// result.
		/// </summary>
		public Boolean Read(String desiredProductName, out ProductConfig productConfig)
		{
			Boolean bSucceeded = true;
			productConfig = null;

			// With no resolver, external entities and DTDs referenced by the document are not
			// fetched.
			XmlReader r = new XmlTextReader(this.mStream) { XmlResolver = null };
			Boolean bReaderRead = true;

			while (bReaderRead && (bReaderRead = r.Read()))
			{
				if (r.IsStartElement())
				{
					String sElement = r.Name.ToLower();

					switch (sElement)
					{
						case "products":
						{
							bSucceeded = this.ProductsRead(r.ReadSubtree(), desiredProductName, out productConfig);
							break;
						}
					}

					if (!bSucceeded)
					{
						break;
					}
				}
			}

			return bSucceeded;
		}
		
		public void Dispose()
		{
		}

		/// <summary>
		/// Without a desired name, every product must parse; each success overwrites productConfig,
		/// so the last product wins, and the first failure returns false. With a name, failing or
		/// non-matching products are skipped and the loop stops at the first match.
		/// </summary>
		private Boolean ProductsRead(XmlReader r, String desiredProductName, out ProductConfig productConfig)
		{
			Boolean bSucceeded = true;
			Boolean bReaderRead = true;

			productConfig = null;

			// This first Read puts the subtree reader on the products element itself, so the loop
			// below visits only its descendants.
			if (!r.Read())
			{
				return false;
			}

			while (bReaderRead && (bReaderRead = r.Read()))
			{
				if (r.IsStartElement())
				{
					String sElement = r.Name.ToLower();

					switch (sElement)
					{
						case "product":
						{
							bSucceeded = this.ProductRead(r.ReadSubtree(), desiredProductName, out productConfig);

							// Move past the "product" element that was just read
							r.Skip();

							if (!String.IsNullOrEmpty(desiredProductName))
							{
								if (bSucceeded)
								{
									// If we were looking for a specific product and we found it, we're done here
									bReaderRead = false;
									break;
								}

								// If we were looking for a specific product and we haven't found it yet, keep reading
								bSucceeded = true;
							}

							break;
						}
					}

					if (!bSucceeded)
					{
						break;
					}
				}
			}

			return bSucceeded;
		}

		/// <summary>
		/// Needs both a name and an id attribute; other attributes are ignored. The name match is
		/// checked only after the features are read, so a non-matching product's features are still
		/// parsed and can still fail.
		/// </summary>
		private Boolean ProductRead(XmlReader r, String desiredProductName, out ProductConfig productConfig)
		{
			Boolean bSucceeded = false;
			ProductConfig config = null;

			productConfig = null;

			if (!r.Read())
			{
				return false;
			}

			if (r.MoveToFirstAttribute())
			{
				config = new ProductConfig();

				for (int i = 0; i < r.AttributeCount; ++i)
				{
					switch (r.Name.ToLower())
					{
						case "name":
						{
							config.ProductName = r.Value;

							break;
						}
						
						case "id":
						{
							try
							{
								// The Guid constructor throws on malformed text such as "abc",
								// which turns into a false result.
								config.ProductID = new Guid(r.Value);
							}
							catch (Exception)
							{
								return false;
							}

							break;
						}
					}
					
					r.MoveToNextAttribute();
				}
			}
			else
			{
				return false;
			}

			if (	(String.IsNullOrEmpty(config.ProductName)) ||
					(config.ProductID == null))
			{
				return false;
			}

			// Set bSucceeded, since the feature reading loop depends on this flag
			bSucceeded = true;

			Boolean bReaderReadLocal = true;
			
			// Each features element supplies one feature; a product with no features element
			// succeeds with empty dictionaries.
			while (bReaderReadLocal && (bReaderReadLocal = r.Read()))
			{
				if (r.IsStartElement())
				{
					String elementName = r.Name.ToLower();

					switch (elementName)
					{
						case "features":
						{
							bSucceeded = this.FeaturesRead(r.ReadSubtree(), ref config);
							
							// Move past the "features" element that was just read
							r.Skip();

							break;
						}
					}
					
					if (!bSucceeded)
					{
						break;
					}
				}
			}

			if (!bSucceeded)
			{
				return false;
			}

			// If we were looking for a specific product, make sure that what we found matches
			// what we were looking for
			if (!String.IsNullOrEmpty(desiredProductName))
			{
				// CompareTo is a culture-aware, case-sensitive comparison, so "Widget" does not
				// match "widget".
				if (desiredProductName.CompareTo(config.ProductName) != 0)
				{
					// This is not the product we were looking for.
					return false;
				}
			}

			productConfig = config;

			return true;
		}
		
		/// <summary>
		/// Reads one feature from the attributes of the features element itself, not from child
		/// elements: name="Export" id="3" adds 3 to Export and Export to 3.
		/// </summary>
		private Boolean FeaturesRead(XmlReader r, ref ProductConfig productConfig)
		{
			if (!r.Read())
			{
				return false;
			}

			if (r.MoveToFirstAttribute())
			{
				String name = null;
				// Used as the id when the element has no id attribute.
				Byte id = Byte.MaxValue;
				
				for (int i = 0; i < r.AttributeCount; ++i)
				{
					switch (r.Name.ToLower())
					{
						case "name":
						{
							name = r.Value;

							break;
						}
						
						case "id":
						{
							try
							{
								// Byte.Parse throws on values such as "256" or "-1", which fails
								// the product.
								id = Byte.Parse(r.Value);
							}
							catch (Exception)
							{
								return false;
							}

							break;
						}
					}
					
					r.MoveToNextAttribute();
				}
				
				if (String.IsNullOrEmpty(name))
				{
					return false;
				}
				
				// Add throws on a duplicate id or name; none of these methods catches it, so it
				// escapes Read.
				productConfig.FeaturesByID.Add(id, name);
				productConfig.FeaturesByName.Add(name, id);
			}
			else
			{
				return false;
			}

			return true;
		}
		
		#endregion
	}
}

namespace Brimeto.PacificBay.Authorization.v1
{
	public class ValidateAuthorization
	{
		#region Nested Types

		/// <summary>
		/// Read from one byte of the decoded key; the value decides which limit data follows it.
		/// </summary>
		public enum KeyLimits : int
		{
			None = 0,
			Demo,
			Date
		};

		public class ValidatedInfo
		{
			#region Instance Member Variables

			private		KeyLimits							mLimits;
			private		int?								mDemoMinutes;
			/// <summary>
			/// Start and end instants in UTC; set only for Date keys.
			/// </summary>
			private		Pair<DateTime, DateTime>			mDateLimited;
			private		Dictionary<Byte,String>				mFeaturesByID;
			private		Dictionary<String,Byte>				mFeaturesByName;

			#endregion

			#region Constructor

			public ValidatedInfo()
			{
				this.Limits = KeyLimits.None;
				this.FeaturesByID = new Dictionary<byte, string>();
				this.FeaturesByName = new Dictionary<string, byte>();
			}

			#endregion

			#region Instance Properties

			public KeyLimits	Limits
			{
				get { return mLimits; }
				set { mLimits = value; }
			}

			public int?				DemoMinutes
			{
				get { return mDemoMinutes; }
				set { mDemoMinutes = value; }
			}

			public Pair<DateTime, DateTime>		DateLimited
			{
				get { return mDateLimited; }
				set { mDateLimited = value; }
			}

			public Dictionary<Byte, String>				FeaturesByID
			{
				get { return mFeaturesByID; }
				private set { mFeaturesByID = value; }
			}
			
			public Dictionary<String, Byte>				FeaturesByName
			{
				get { return mFeaturesByName; }
				private set { mFeaturesByName = value; }
			}
			#endregion
		}

		private class KeyMaterial
		{
			internal static String PublicKey
			{
				get { return "PUBLIC_KEY_PLACEHOLDER"; }
			}

			internal static String PrivateKey
			{
				get { return "PRIVATE_KEY_PLACEHOLDER"; }
			}
		}

		#endregion

		#region Static Member Variables

		private const Byte mByteKeyVersion = 1;

		/// <summary>
		/// Each entry is parsed as a Guid by CheckBlacklist.
		/// </summary>
		private static readonly String[] mBlackList = new String[0];

		#endregion
		
		#region Static Methods

        /// <summary>
        /// Returns false when appID is empty, appName is empty, authorizationKey is null, the
        /// version byte is not 1, or anything throws (the exception is logged); otherwise it
        /// returns ValidateV1's result.
        /// </summary>
        public static Boolean Validate(ProductConfig productConfig, Guid appID, String appName, String authorizationKey, out ValidatedInfo validatedInfo)
		{
			DSACryptoServiceProvider		dsaEncoder = null;
			RSACryptoServiceProvider		rsaDecoder = null;

			try
			{
				if (	(appID != Guid.Empty) &&
						(!String.IsNullOrEmpty(appName)) &&
						(authorizationKey != null))
				{
					dsaEncoder = new DSACryptoServiceProvider();
					DSAParameters dsaParams = new Brimeto.PacificBay.Authorization.Core.Crypto.AsnKeyParser(
						Convert.FromBase64String(KeyMaterial.PublicKey)).ParseDSAPublicKey();
					dsaEncoder.ImportParameters(dsaParams);
	
					rsaDecoder = new RSACryptoServiceProvider();
					RSAParameters rsaParams = new Brimeto.PacificBay.Authorization.Core.Crypto.AsnKeyParser(
						Convert.FromBase64String(KeyMaterial.PrivateKey)).ParseRSAPrivateKey();
					rsaDecoder.ImportParameters(rsaParams);
	
					Byte[] authorizationKeyBlob = Convert.FromBase64String(authorizationKey);
					// The false argument selects PKCS#1 v1.5 padding rather than OAEP.
					Byte[] decodedBlob = rsaDecoder.Decrypt(authorizationKeyBlob, false);
					
					Int32 index = 0;
	
					// index advances past each field read, so ValidateV1 starts right after the
					// version byte.
					Byte keyVersion = ByteAccessor.GetByte(decodedBlob, ref index);
					switch (keyVersion)
					{
						case mByteKeyVersion:
						{
							return ValidateAuthorization.ValidateV1(
											decodedBlob,
											index,
											dsaEncoder,
											productConfig,
											appID,
											appName,
											authorizationKey,
											out validatedInfo);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);
			}

			// Reached only when no version-1 result was returned.
			validatedInfo = null;
			
			if(rsaDecoder != null)
			{
				rsaDecoder.Dispose();
				rsaDecoder = null;
			}
			
			if(dsaEncoder != null)
			{
				dsaEncoder.Dispose();
				dsaEncoder = null;
			}
			
			return false;
		}

		/// <summary>
		/// Layout after the version byte: signature length (1 byte), signature, limit (1 byte),
		/// then an Int32 of minutes for Demo or two Int64 tick counts for Date, then a feature
		/// count (1 byte) and one byte per feature. A Demo key with a 40-byte signature and 2
		/// features is 1+1+40+1+4+1+2 = 50 bytes.
		/// </summary>
		static private Boolean ValidateV1(Byte[] blob,
											Int32 blobOffset,
											DSACryptoServiceProvider signature,
											ProductConfig productConfig,
											Guid appID,
											String appName,
											String authorizationKey,
											out ValidatedInfo validatedInfo)
		{
			try
			{
				UInt16 signatureSize = ByteAccessor.GetByte(blob, ref blobOffset);
				Byte[] signatureBytes = ByteAccessor.GetBytes(blob, ref blobOffset, signatureSize);

				// The signature covers only the product ID, app ID and app name, which ties the
				// key to that combination.
				Byte[] hashData = CreateHashDataFrom(productConfig.ProductID.Value, appName, appID);

				if (!signature.VerifyData(hashData, signatureBytes))
				{
					validatedInfo = null;
					return false;
				}
	
				if (CheckBlacklist(appID))
				{
					validatedInfo = null;
					return false;
				}
	
				validatedInfo = new ValidatedInfo();
				// Any byte other than 1 or 2 falls to the default case, so no limit data is read
				// before the feature count.
				validatedInfo.Limits = (KeyLimits) ByteAccessor.GetByte(blob, ref blobOffset);
				
				switch (validatedInfo.Limits)
				{
					case KeyLimits.Demo:
					{
						validatedInfo.DemoMinutes = ByteAccessor.GetInt32(blob, ref blobOffset);
						break;
					}
					
					case KeyLimits.Date:
					{
						// Out-of-range tick counts make the DateTime constructor throw; that is
						// caught below, giving a false result.
						validatedInfo.DateLimited = new Pair<DateTime, DateTime>(	new DateTime(
					  																ByteAccessor.GetInt64(
					  																	blob, ref blobOffset), DateTimeKind.Utc),
					  																new DateTime(
					  																ByteAccessor.GetInt64(
					  																	blob, ref blobOffset), DateTimeKind.Utc));
						break;
					}
	
					case KeyLimits.None:
					default:
					{
						break;
					}
				}
	
				Byte featureCount = ByteAccessor.GetByte(blob, ref blobOffset);
				
				for (int i = 0; i < featureCount; ++i)
				{
					Byte featureID = ByteAccessor.GetByte(blob, ref blobOffset);
					
					// Feature ids that the product does not define are dropped silently; a
					// repeated id makes Add throw, which returns false.
					if (productConfig.FeaturesByID.ContainsKey(featureID))
					{
						String featureFriendlyName = productConfig.FeaturesByID[featureID];
						
						validatedInfo.FeaturesByID.Add(featureID, featureFriendlyName);
						validatedInfo.FeaturesByName.Add(featureFriendlyName, featureID);
					}
				}
				
				return true;
			}
			catch (Exception ex)
			{
				Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);
			}
			
			validatedInfo = null;
			
			return false;
		}

		/// <summary>
		/// Returns true on the first entry equal to guid, false once the list is exhausted; a
		/// malformed entry throws into ValidateV1's catch.
		/// </summary>
		static private Boolean CheckBlacklist(Guid guid)
		{
			var blackList = mBlackList;
			
			foreach (String blackListed in blackList)
			{
				if (guid.Equals(new Guid(blackListed)))
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Writes the 16-byte product GUID, then the 16-byte app GUID, then appName through
		/// WriteTwoByteCount, so the key must have been signed over this same byte order.
		/// </summary>
		static private Byte[] CreateHashDataFrom(Guid productID, String appName, Guid appID)
		{
			MemoryStream buffer = new MemoryStream();
			StreamAccessor.Write(buffer, productID.ToByteArray());
			StreamAccessor.Write(buffer, appID.ToByteArray());
			StreamAccessor.WriteTwoByteCount(buffer, appName);

			Byte[] byteArray = buffer.ToArray();

			Byte[] result = new Byte[byteArray.Length];

			Array.Copy(byteArray, result, byteArray.Length);

			byteArray = null;

			buffer.Close();
			buffer.Dispose();

			return result;
		}

		#endregion
	}
}
