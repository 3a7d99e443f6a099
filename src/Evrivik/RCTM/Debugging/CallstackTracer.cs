/*
 * Builds a text trace of either the whole call stack or one caller frame, one line per frame in
 * the form "Type:Method(ParamTypes) (at sub/path:line". Get raises the requested mode to the
 * configured TraceMode through TranslateTraceMode and gathers StackFrame objects with file
 * information. It renders each frame through RenderStackFrame, which chains AppendMethodInfo and
 * AppendSubPath. A single StringBuilder on the instance is cleared at the start of each rendering
 * branch and reused by every call.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Evrivik.RCTM.Debugging
{
	/// <summary>
	///     A callstack tracer that does not use System.IO.
	/// </summary>
	public class CallstackTracer
	{
		/// <summary>
		/// Reused buffer: each branch of Get empties it before rendering and returns a new string
		/// built from it.
		/// </summary>
		private readonly StringBuilder textBuilder = new StringBuilder();
		/// <summary>
		/// AppendSubPath strips this prefix from every file name by length, plus one separator
		/// character.
		/// </summary>
		private readonly string projectDirectory;
		private readonly string newLine;

		/// <summary>
		/// Minimum trace level: Get replaces any requested mode that has a lower enum value with
		/// this one.
		/// </summary>
		private TraceMode traceMode;

		public CallstackTracer( string projectDirectory )
		{
			this.projectDirectory = projectDirectory;
			this.newLine          = Environment.NewLine;
		}

		public TraceMode TraceMode { get { return this.traceMode; } set { this.traceMode = value; } }

		/// <summary>
		///     Returns the trace as a string.
		/// </summary>
		/// <param name="mode">Method, Callstack, and so on.</param>
		/// <param name="skipEntries">How many methods to skip past.</param>
		/// <returns></returns>
		public string Get( TraceMode mode, int skipEntries )
		{
			// Modes other than Callstack and Method fall through and make Get return null.
			switch (this.TranslateTraceMode( mode ))
			{
				case TraceMode.Callstack:
					textBuilder.Remove( 0, textBuilder.Length );
					// The extra 1 skips Get's own frame, so with skipEntries 0 the trace starts at
					// Get's caller; passing true captures file and line information.
					StackTrace stackTrace = new StackTrace( skipEntries + 1, true );
					for (int i = 0; i < stackTrace.FrameCount; i++)
					{

// ReSharper disable once RedundantNameQualifier
						System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame( i );
						// A frame whose file name or method is unavailable still produces a
						// placeholder line, so the number of frames stays visible.
						if (!IsValid( stackFrame ))
						{
							textBuilder.AppendLine( "-- No information --- " );
							continue;
						}

						RenderStackFrame( textBuilder, stackFrame, this.projectDirectory );
						textBuilder.Append( this.newLine );
					}

					return textBuilder.ToString();

				case TraceMode.Method:
					// The same +1 offset applies here, and an invalid frame yields an empty string
					// instead of a placeholder.
					var frame = new StackFrame( skipEntries + 1, true );
					textBuilder.Remove( 0, textBuilder.Length );
					if (IsValid( frame ))
					{
						RenderStackFrame( textBuilder, frame, this.projectDirectory );
						textBuilder.Append( this.newLine );
					}

					return textBuilder.ToString();
			}

			return null;
		}

		/// <summary>
		///     If the user specifies that the trace cannot go higher than a certain level
		///     e.g. user = Callstack, default = Method - shows method
		/// </summary>
		/// <param name="mode"></param>
		/// <returns></returns>
		private TraceMode TranslateTraceMode( TraceMode mode )
		{
			// Returns whichever of the configured mode and the requested mode has the larger enum
			// value.
			return this.traceMode <= mode ? mode : this.traceMode;
		}

		private static bool IsValid( StackFrame frame )
		{
			// Both values are needed because RenderStackFrame dereferences the method and the file
			// name.
			return frame.GetFileName() != null && frame.GetMethod() != null;
		}

		private static void RenderStackFrame( StringBuilder builder, StackFrame frame, string projectDirectory )
		{
			AppendMethodInfo( builder, frame.GetMethod() );
			builder.Append( " (at " );
			AppendSubPath( builder, frame.GetFileName(), projectDirectory );
			builder.Append( ':' );
			builder.Append( frame.GetFileLineNumber() );
		}

		private static void AppendMethodInfo( StringBuilder builder, MethodBase method )
		{
			// The type is appended through its ToString, which gives the namespace-qualified name;
			// parameter types below use only their short Name.
			builder.Append( method.ReflectedType );
			builder.Append( ':' );
			builder.Append( method.Name );
			builder.Append( '(' );
			ParameterInfo[] parameters = method.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i != 0)
				{
					builder.Append( ", " );
				}

				builder.Append( parameters[ i ].ParameterType.Name );
			}

			builder.Append( ')' );
		}

		private static void AppendSubPath( StringBuilder builder, string fileName, string projectDirectory )
		{
			// Starts one past the directory length to skip the separator. With directory "C:/Proj"
			// (7 characters) and file "C:/Proj/Assets/A.cs", the output is "Assets/A.cs". The
			// prefix is skipped by length only and is never compared, and a path no longer than
			// that appends nothing.
			for (int textIndex = projectDirectory.Length + 1; textIndex < fileName.Length; textIndex++)
			{
				builder.Append( fileName[ textIndex ] );
			}
		}
	}
}
