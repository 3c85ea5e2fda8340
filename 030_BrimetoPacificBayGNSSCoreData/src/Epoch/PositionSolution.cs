/*
 * Holds one epoch's navigation result and can deep-copy it through Clone or render it as an NMEA
 * GGA sentence through the static ToNMEA, which accepts any IPositionSolution. Assigning QAQCInfo
 * recalculates RawCEA, and assigning RawCEA overwrites CEA, so whichever of these runs last
 * decides CEA. The copy constructor rebuilds nested objects through their own copy constructors,
 * so a clone shares only the SVID elements with its source.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Algorithms;
using System;
using System.Globalization;
using System.Text;

namespace Brimeto.PacificBay.GNSS.Core.Data.Epoch
{
	public class PositionSolution : IPositionSolution, ICloneable
	{
		private Axis3D _qaqcInfo;

		private Axis2D _rawCEA;

		public GPSDateTime WeekTime
		{
			get;
			set;
		}
		public PositionSolutionModeType SolutionMode
		{
			get;
			set;
		}
		public Position3D Position
		{
			get;
			set;
		}
		public Axis2D Velocity2D
		{
			get;
			set;
		}
		public Axis3D Velocity3D
		{
			get;
			set;
		}
		public DOPInfo DOPInfo
		{
			get;
			set;
		}
		public Heading Heading
		{
			get;
			set;
		}
		public Axis3D QAQCInfo
		{
			get
			{
				return this._qaqcInfo;
			}
			set
			{
				// A null value is ignored rather than stored, so QAQCInfo cannot be cleared once
				// set; a non-null value starts the CEA chain below.
				if (value == null)
				{
					return;
				}
				this._qaqcInfo = value;
				// Going through the RawCEA setter rather than its field also pushes the computed
				// pair into CEA.
				this.RawCEA = GNSSAlgorithms.CalculateCEA(this._qaqcInfo);
			}
		}
		public Axis2D RawCEA
		{
			get
			{
				return this._rawCEA;
			}
			set
			{
				if (value == null)
				{
					return;
				}
				this._rawCEA = value;
				// CEA receives the same Axis2D instance, not a copy, so both properties point to
				// one object until CEA is assigned on its own; setting CEA never touches RawCEA.
				this.CEA = this._rawCEA;
			}
		}
		public Axis2D CEA
		{
			get;
			set;
		}
		public Clock Clock
		{
			get;
			set;
		}
		public Augmentation Augmentation
		{
			get;
			set;
		}
		public SVID[] Satellites
		{
			get;
			set;
		}
		public bool DitheredPosition
		{
			get;
			set;
		}
		public PositionSolution()
		{
			this.SolutionMode = PositionSolutionModeType.None;
			this.DitheredPosition = false;
		}
		public object Clone()
		{
			return new PositionSolution(this);
		}
		/// <summary>
		/// Returns null unless the mode is Old, LatLon or LatLonAlt. Position, DOPInfo, WeekTime
		/// and Satellites are read without null checks, so they must be set for those modes.
		/// </summary>
		public static string ToNMEA(IPositionSolution positionSolution)
		{
			if (positionSolution.SolutionMode != PositionSolutionModeType.Old && positionSolution.SolutionMode != PositionSolutionModeType.LatLon && positionSolution.SolutionMode != PositionSolutionModeType.LatLonAlt)
			{
				return null;
			}
			// The factor is 180/π, so Latitude is taken in radians. Example: −33.5° in radians
			// gives absolute 33.5, whole degrees 33 and minutes 30.0, which prints as "3330,S"
			// because 00.##### drops empty decimals.
			double latitudeDegrees = Math.Abs(positionSolution.Position.Latitude * 57.295779513082323);
			int latitudeWholeDegrees = (int)Math.Floor(latitudeDegrees);
			double latitudeMinutes = (latitudeDegrees - (double)latitudeWholeDegrees) * 60.0;
			string northSouth = (positionSolution.Position.Latitude < 0.0) ? "S" : "N";
			string latitudeField = string.Format(CultureInfo.InvariantCulture, "{0:00}{1:00.#####},{2}", new object[]
			{
				latitudeWholeDegrees,
				latitudeMinutes,
				northSouth
			});
			double longitudeDegrees = Math.Abs(positionSolution.Position.Longitude * 57.295779513082323);
			int longitudeWholeDegrees = (int)Math.Floor(longitudeDegrees);
			double longitudeMinutes = (longitudeDegrees - (double)longitudeWholeDegrees) * 60.0;
			string eastWest = (positionSolution.Position.Longitude < 0.0) ? "W" : "E";
			// Longitude uses three degree digits, so 151.25° west becomes "15115,W".
			string longitudeField = string.Format(CultureInfo.InvariantCulture, "{0:000}{1:00.#####},{2}", new object[]
			{
				longitudeWholeDegrees,
				longitudeMinutes,
				eastWest
			});
			// The quality stays 1 without Augmentation, for SolutionType.Unknown, and for carrier
			// solutions whose Engine is None.
			string quality = "1";
			if (positionSolution.Augmentation != null)
			{
				Augmentation.SolutionType solution = positionSolution.Augmentation.Solution;
				switch (solution)
				{
				case Augmentation.SolutionType.Uncorrected:
					quality = "1";
					break;
				case Augmentation.SolutionType.CodeCorrected:
					quality = "2";
					break;
				case Augmentation.SolutionType.CarrierFixed:
				case Augmentation.SolutionType.CarrierFloat:
					// Carrier solutions from the RTX, OmniSTAR, RTK or WARTK engines give 5 when
					// fixed and 4 when float; SBAS, VRS, Unknown or any unlisted engine gives 2.
					switch (positionSolution.Augmentation.Engine)
					{
					case Augmentation.EngineType.None:
						break;
					case Augmentation.EngineType.RTX:
					case Augmentation.EngineType.OmniSTAR:
					case Augmentation.EngineType.RTK:
					case Augmentation.EngineType.WARTK:
						quality = (solution == Augmentation.SolutionType.CarrierFixed) ? "5" : "4";
						break;
					default:
						quality = "2";
						break;
					}
					break;
				}
			}
			string hdop = string.Format(CultureInfo.InvariantCulture, "{0:F01}", new object[]
			{
				positionSolution.DOPInfo.HDOP
			});
			string altitude = string.Format(CultureInfo.InvariantCulture, "{0:F03}", new object[]
			{
				positionSolution.Position.Altitude
			});
			// Field order: UTC time with a fixed ".0" fraction, latitude, longitude, quality,
			// satellite count, HDOP to one decimal, altitude to three decimals in metres, a zero
			// separation in metres, and two empty trailing fields.
			string body = string.Concat(new object[]
			{
				"GPGGA,",
				positionSolution.WeekTime.ToUTC().ToString("HHmmss"),
				".0,",
				latitudeField,
				",",
				longitudeField,
				",",
				quality,
				",",
				positionSolution.Satellites.Length,
				",",
				hdop,
				",",
				altitude,
				",M,0,M,,"
			});
			// The checksum covers only the body, without the leading $ or the *, and is written as
			// two uppercase hex digits before CRLF.
			return "$" + body + string.Format(CultureInfo.InvariantCulture, "*{0:X02}\r\n", new object[]
			{
				Checksums.SimpleXORByte(Encoding.ASCII.GetBytes(body))
			});
		}
		private PositionSolution(PositionSolution other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			if (other.WeekTime != null)
			{
				this.WeekTime = new GPSDateTime(other.WeekTime);
			}
			this.SolutionMode = other.SolutionMode;
			if (other.Position != null)
			{
				this.Position = new Position3D(other.Position);
			}
			if (other.Velocity2D != null)
			{
				this.Velocity2D = new Axis2D(other.Velocity2D);
			}
			if (other.Velocity3D != null)
			{
				this.Velocity3D = new Axis3D(other.Velocity3D);
			}
			if (other.Heading != null)
			{
				this.Heading = new Heading(other.Heading);
			}
			// Assigning RawCEA also points CEA at the new copy; the next step then gives CEA its
			// own copy of other.CEA.
			if (other.RawCEA != null)
			{
				this.RawCEA = new Axis2D(other.RawCEA);
			}
			if (other.CEA != null)
			{
				this.CEA = new Axis2D(other.CEA);
			}
			if (other.DOPInfo != null)
			{
				this.DOPInfo = new DOPInfo(other.DOPInfo);
			}
			// QAQCInfo is copied into its field, so RawCEA and CEA keep the values copied above.
			if (other.QAQCInfo != null)
			{
				this._qaqcInfo = new Axis3D(other.QAQCInfo);
			}
			if (other.Clock != null)
			{
				this.Clock = new Clock(other.Clock);
			}
			if (other.Augmentation != null)
			{
				this.Augmentation = new Augmentation(other.Augmentation);
			}
			// The array is new, but CopyTo copies element references, so both solutions share the
			// same SVID objects.
			this.Satellites = null;
			if (other.Satellites != null)
			{
				this.Satellites = new SVID[other.Satellites.Length];
				other.Satellites.CopyTo(this.Satellites, 0);
			}
			this.DitheredPosition = other.DitheredPosition;
		}
	}
}
