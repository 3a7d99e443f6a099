/*
 * Static wrappers around Unity's Debug logging. The [Conditional] attributes remove the info and
 * warning calls at their call sites unless RCTM_DEV is defined, while the error calls always log.
 */
using System.Diagnostics;

namespace Evrivik.RCTM.Debugging
{
	public class DebugTools
	{
		/// <summary>
		/// When RCTM_DEV is undefined, the call is removed together with the evaluation of its
		/// arguments.
		/// </summary>
		[Conditional( "RCTM_DEV" )]
		public static void Log( string message )
		{
			UnityEngine.Debug.Log( message );
		}

		[Conditional( "RCTM_DEV" )]
		public static void Log( string message, params object[] args )
		{
			// string.Format requires literal braces in the message to be escaped, and a
			// placeholder index with no matching argument throws FormatException.
			message = string.Format( message, args );
			UnityEngine.Debug.Log( message );
		}

		[Conditional( "RCTM_DEV" )]
		public static void LogWarning( string message )
		{
			UnityEngine.Debug.LogWarning( message );
		}

		[Conditional( "RCTM_DEV" )]
		public static void LogWarning( string message, params object[] args )
		{
			message = string.Format( message, args );
			UnityEngine.Debug.LogWarning( message );
		}

		public static void LogError( string message )
		{
			UnityEngine.Debug.LogError( message );
		}

		/// <summary>
		/// Formats the message, then forwards it to the single-argument overload.
		/// </summary>
		public static void LogError( string message, params object[] args )
		{
			message = string.Format( message, args );
			LogError( message );
		}

		[Conditional( "UNITY_ASSERTIONS" )]
		public static void Assert( bool expression, string errorMessage )
		{
		}

		[Conditional( "UNITY_ASSERTIONS" )]
		public static void Assert( bool expression, string errorMessage, params object[] args )
		{
			errorMessage = string.Format( errorMessage, args );
		}
	}
}
