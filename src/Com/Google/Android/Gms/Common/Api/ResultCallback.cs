namespace Com.Google.Android.Gms.Common.Api
{
	/// <summary>
	/// <para>A general interface for receiving the result from a PendingResult. An object that implements this interface can be passed to PendingResult#setResultCallback(com.google.android.gms.common.api.ResultCallback) in order to receive the final result from the API call represented by the PendingResult.</para>
	/// </summary>
	/// <java-name>
	/// com/google/android/gms/common/api/ResultCallback
	/// </java-name>
	public interface ResultCallback<R> where R : Result
	{
		/// <summary>
		/// <para>Called when the result is ready.</para>
		/// </summary>
		/// <java-name>
		/// onResult
		/// </java-name>
		void onResult(R arg_Result_1);
	}

}
