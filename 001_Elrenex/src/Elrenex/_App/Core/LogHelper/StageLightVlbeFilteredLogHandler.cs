using System;
using UnityEngine;

namespace Elrenex._App.Core.LogHelper
{
	/// <summary>
	/// Filters out all StageLight/VLBE-originated logs before they hit the Unity console.
	/// Wrap at startup so platform/editor logs remain unchanged.
	/// </summary>
	public sealed class StageLightVlbeFilteredLogHandler : ILogHandler
	{
		/// <summary>
		/// The wrapped handler; null makes every call do nothing.
		/// </summary>
		private readonly ILogHandler _inner;

		public StageLightVlbeFilteredLogHandler(ILogHandler inner)
		{
			_inner = inner;
		}

		public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
		{
			// Only the format string and string arguments are checked, and a match on any of them
			// drops the whole line.
			if (StageLightVlbeLogSilencer.ShouldSuppress(format)
			    || StageLightVlbeLogSilencer.ShouldSuppressAny(args))
				return;

			_inner?.LogFormat(logType, context, format, args);
		}

		public void LogException(Exception exception, UnityEngine.Object context)
		{
			// Keep fatal exceptions visible even if from StageLight/VLBE stacks.
			_inner?.LogException(exception, context);
		}
	}
}
