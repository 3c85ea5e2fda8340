/*
 * Holds seven enum-valued settings that describe how a position fix was corrected, each settable
 * after construction. PositionSolution carries one, and its ToNMEA reads only Solution and Engine
 * to choose the quality digit. One constructor takes every value, and the other copies all seven
 * from an existing instance, which must not be null.
 */
using Brimeto.PacificBay.Core;
using System;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class Augmentation
	{
		public Augmentation.SolutionType Solution
		{
			get;
			set;
		}
		public Augmentation.EngineType Engine
		{
			get;
			set;
		}
		public Augmentation.SourceType Source
		{
			get;
			set;
		}
		public Augmentation.OccupationType Occupation
		{
			get;
			set;
		}
		public Augmentation.FrequencyType Frequency
		{
			get;
			set;
		}
		public Augmentation.NetworkType Network
		{
			get;
			set;
		}
		public Augmentation.RTXType RTX
		{
			get;
			set;
		}
		public Augmentation(Augmentation.SolutionType solution, Augmentation.EngineType engine, Augmentation.SourceType source, Augmentation.OccupationType occupation, Augmentation.FrequencyType frequency, Augmentation.NetworkType network, Augmentation.RTXType rtx)
		{
			this.Solution = solution;
			this.Engine = engine;
			this.Source = source;
			this.Occupation = occupation;
			this.Frequency = frequency;
			this.Network = network;
			this.RTX = rtx;
		}
		public Augmentation(Augmentation other)
		{
			this.Solution = other.Solution;
			this.Engine = other.Engine;
			this.Source = other.Source;
			this.Occupation = other.Occupation;
			this.Frequency = other.Frequency;
			this.Network = other.Network;
			this.RTX = other.RTX;
		}
		public enum SolutionType : byte
		{
			Uncorrected,
			Unknown,
			CodeCorrected,
			CarrierFloat,
			CarrierFixed
		}
		public enum EngineType : byte
		{
			None,
			Unknown,
			RTX,
			SBAS,
			OmniSTAR,
			RTK,
			WARTK,
			VRS
		}
		public enum SourceType : byte
		{
			None,
			Unknown,
			SBAS,
			Internet,
			OmniSTAR,
			Radio,
			Satellite,
			LBand
		}
		public enum OccupationType : byte
		{
			None,
			Unknown,
			Static,
			Kinematic,
			NotApplicable
		}
		/// <summary>
		/// Flags enum: L1 and L2 are separate bits, so MultiFrequency equals 3 and a HasFlag(L1)
		/// test is true for it; Unknown uses the high bit 128 and can be combined with the others.
		/// </summary>
		[Flags]
		public enum FrequencyType : byte
		{
			None = 0,
			L1 = 1,
			L2 = 2,
			Unknown = 128,
			MultiFrequency = L1 | L2
		}
		/// <summary>
		/// Unlike the byte-backed enums above, NetworkType and RTXType use the default int storage.
		/// </summary>
		public enum NetworkType
		{
			None,
			Local,
			Regional,
			Global,
			P2Connect,
			SingleBase
		}
		public enum RTXType
		{
			None,
			CenterPoint,
			xFill,
			RangePoint,
			FieldPoint,
			ViewPoint,
			GVBS
		}
	}
}
