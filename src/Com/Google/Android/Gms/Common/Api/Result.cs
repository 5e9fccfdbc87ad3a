namespace Com.Google.Android.Gms.Common.Api
{
	/// <summary>
	/// <para>A response to an asynchronous request from a Google API client. When you initiate a request, you can add a listener to be called when the request is complete. The result object represents the response from the service.</para>
	/// <para><para>com.google.android.gms.common.api.Result is the base interface for results from API calls that have no additional information beyond the response <code> Status </code>.   </para></para>
	/// </summary>
	/// <java-name>
	/// com/google/android/gms/common/api/Result
	/// </java-name>
	public interface Result
	{
		/// <summary>
		/// <para>Retrieves the Status from the method call.</para>
		/// </summary>
		/// <returns>
		/// <para>Returns the status.</para>
		/// </returns>
		/// <java-name>
		/// getStatus
		/// </java-name>
		Status getStatus();
	}

}
