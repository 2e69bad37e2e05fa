/*
 * Gives identifiers for the local machine: its computer name and a network physical address.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace AppUpdate
{
	class Machine
	{
		/// <summary>
		/// Takes only the first interface enumerated, and returns null when there is none.
		/// </summary>
		public static String GetMacAddress()
		{
			String macAddr = null;
			NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();
			foreach ( NetworkInterface niTemp in nic )
			{
				PhysicalAddress mac = niTemp.GetPhysicalAddress();
				macAddr = mac.ToString();
				break;
			}
			return macAddr;
		}
		public static String GetComputerName()
		{
			return SystemInformation.ComputerName;
		}
	}
}
