/*
 * Builds a description of the Android device for IPlatformInfo callers: the platform type, plus a
 * multi-line text from Build fields, the first available network hardware address, the default
 * Bluetooth adapter's address and name, and the display metrics. HardwareVersion calls the three
 * address and name methods in turn, and if any step throws it logs the error and returns whatever
 * lines were gathered before it.
 */
using Android.Bluetooth;
using Android.Net;
using Android.OS;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Brimeto.BRANELOR.PuckApp.Core.Common.Devices;
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.Core.Droid
{
	public class PlatformInfo : IPlatformInfo
	{
		public OSPlatformType OSPlatform
		{
			get
			{
				return OSPlatformType.Android;
			}
		}

		public string HardwareVersion
		{
			get
			{
				var sb = new System.Text.StringBuilder();

				// An exception here stops all later appends, so callers may get partial text
				// rather than an empty string.
				try
				{					
					
					sb.Append("Device : " + Build.Device);
					sb.AppendLine();

					sb.Append("Brand : " + Build.Brand);
					sb.AppendLine();

					sb.Append("MAC : " + MACAddress());
					sb.AppendLine();

					sb.Append("Bluetooth : " + MACAddressBluetooth());
					sb.AppendLine();

					sb.Append("Bluetooth Name : " + BluetoothLocalName());
					sb.AppendLine();					

					// Screen Resolution
					var resolution = Android.App.Application.Context.Resources.DisplayMetrics;
                    
					// Screen Density
					sb.AppendFormat("Screen Density Category: {0}", resolution.DensityDpi);
					sb.AppendLine();
                    
					// Actual Screen Density
					sb.AppendFormat("Actual Screen Density: {0} dpi x-axis, {1} dpi y-axis",
					                resolution.Xdpi, resolution.Ydpi);
					sb.AppendLine();
                    
					// Screen Width
					sb.AppendFormat("Screen Width: {0}px / {1} dp",
					                resolution.WidthPixels,
					                Android.App.Application.Context.Resources.Configuration.ScreenWidthDp);
					sb.AppendLine();
                    
					// Screen Height
					sb.AppendFormat("Screen Height: {0}px / {1} dp",
					                resolution.HeightPixels,
					                Android.App.Application.Context.Resources.Configuration.ScreenHeightDp);
					sb.AppendLine();
                    
				}
				catch(Exception ex)
				{
					Log.Instance(this).Error("Failed to get all the information", ex);
				}

				return sb.ToString();
			}
		}

		public string MACAddress()
		{
			string mac = "N/A";

			try
			{
				String macSerial = "";
				NetworkInterface[] nArray = NetworkInterface.GetAllNetworkInterfaces();
				macSerial = string.Empty;

				// The check keeps the first non-empty physical address; an interface that reports
				// an empty address leaves macSerial empty, so the next one is tried.
				foreach (NetworkInterface ni in nArray)
				{
					if (macSerial == string.Empty)
					{
						var ipprops = ni.GetIPProperties();
						macSerial = ni.GetPhysicalAddress().ToString();
					}
				}
				// When no interface reports an address, this returns an empty string rather than
				// "N/A".
				mac = macSerial;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString() + " : " + e.Message);
				mac = "Not Returned";
			}

			return mac;
		}

		public string MACAddressBluetooth()
		{
			string blueaddy = "N/A";
			BluetoothAdapter blueApt = BluetoothAdapter.DefaultAdapter;
			// A null default adapter means the device has no Bluetooth, so a message is returned
			// in place of an address.
			if (blueApt == null)
			{
				blueaddy = "device does not support bluetooth";
			}
			else
			{
				blueaddy = blueApt.Address;
			}
			return blueaddy;
		}

		public string BluetoothLocalName()
		{
			string bluename = "";
			BluetoothAdapter blueApt = BluetoothAdapter.DefaultAdapter;
			// The same null-adapter rule as MACAddressBluetooth, so both report the same message
			// on devices without Bluetooth.
			if (blueApt == null)
			{
				bluename = "device does not support bluetooth";
			}
			else
			{
				bluename = blueApt.Name;
			}

			return bluename;
		}
	}



}
