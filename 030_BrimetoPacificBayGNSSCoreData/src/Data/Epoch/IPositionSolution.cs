namespace Brimeto.PacificBay.GNSS.Core.Data.Epoch
{
	/// <summary>
	/// One epoch's fix, as receivers publish it and the service sends it on.
	/// </summary>
	public interface IPositionSolution
	{
		GPSDateTime WeekTime { get; set; }

		PositionSolutionModeType SolutionMode { get; set; }

		Position3D Position { get; set; }

		Axis2D Velocity2D { get; set; }

		Axis3D Velocity3D { get; set; }

		DOPInfo DOPInfo { get; set; }

		Heading Heading { get; set; }

		Axis3D QAQCInfo { get; set; }

		Axis2D CEA { get; set; }

		Augmentation Augmentation { get; set; }

		SVID[] Satellites { get; set; }

		bool DitheredPosition { get; }
	}
}
