using System;

namespace Brimeto.PacificBay.Core
{
	public static class Helpers
	{
		/// <summary>
		/// Disposes the object if there is one and returns null, so a field is cleared in the
		/// same statement: <c>x = Helpers.Dispose(x)</c>.
		/// </summary>
		public static T Dispose<T>(this T disposable) where T : class, IDisposable
		{
			if (disposable != null)
				disposable.Dispose();

			return null;
		}
	}
}
