/*
 * Holds the figures from a network speed test: a success flag, the time taken, the megabytes
 * downloaded and the speed. SpeedTestResult carries the callback that receives them. The + and /
 * operators let several runs be summed field by field and then divided by their count to give an
 * average. Because + ANDs the success flags, one failed run marks the total as failed.
 */
using UnityEngine;
using System;

namespace WelroRo.NetSpeedTestTools {
	internal class SpeedTestResult {
		internal Action<NetSpeedTestResultValues> resultValues;
	}
	
	internal class NetSpeedTestResultValues {
		internal bool success = true;
		internal float timeTaken, dataDownloadedInMB, speedInMbps;
		
		internal NetSpeedTestResultValues() { }
		
		internal NetSpeedTestResultValues(float timeTaken, float dataDownloadedInMB, float speedInMbps) {
			this.success = true;
			this.timeTaken = timeTaken;
			this.dataDownloadedInMB = dataDownloadedInMB;
			this.speedInMbps = speedInMbps;
		}
		
		internal static NetSpeedTestResultValues FailureValues() {
			NetSpeedTestResultValues nstrv = new NetSpeedTestResultValues() {
				success = false
			};
			nstrv.timeTaken = nstrv.dataDownloadedInMB = nstrv.speedInMbps = 0;
			
			return nstrv;
		}
		
		/// <summary>
		/// Zeroed and successful, so it leaves other values unchanged under + and serves as a
		/// starting total.
		/// </summary>
		internal static NetSpeedTestResultValues EmptyValues() {
			NetSpeedTestResultValues nstrv = new NetSpeedTestResultValues() {
				success = true
			};
			nstrv.timeTaken = nstrv.dataDownloadedInMB = nstrv.speedInMbps = 0;
			
			return nstrv;
		}
		
		// operator overloading for net speed test result values..
		public static NetSpeedTestResultValues operator +(NetSpeedTestResultValues a, NetSpeedTestResultValues b) {
			NetSpeedTestResultValues c = new NetSpeedTestResultValues() {
				success = a.success && b.success,
				timeTaken = a.timeTaken + b.timeTaken,
				dataDownloadedInMB = a.dataDownloadedInMB  + b.dataDownloadedInMB,
				speedInMbps = a.speedInMbps + b.speedInMbps
			};
			
			return c;
		}
		
		/// <summary>
		/// Divides every number field and keeps the flag. For example, runs of 2 s and 4 s sum to 6
		/// s, and dividing by 2 gives 3 s. Float division by zero gives infinity or NaN rather than
		/// an exception.
		/// </summary>
		public static NetSpeedTestResultValues operator /(NetSpeedTestResultValues a, float b) {
			NetSpeedTestResultValues c = new NetSpeedTestResultValues() {
				success = a.success,
				timeTaken = a.timeTaken / b,
				dataDownloadedInMB = a.dataDownloadedInMB / b,
				speedInMbps = a.speedInMbps / b
			};
			
			return c;
		}
		
		public override string ToString() {
			return "Success : " + success.ToString() + "\n"
				+ "Time taken : " + timeTaken.ToString() + "\n"
				+ "Data Downloaded : " + dataDownloadedInMB.ToString() + "\n"
				+ "Speed in MBps : " + speedInMbps.ToString();
		}
	}
}
