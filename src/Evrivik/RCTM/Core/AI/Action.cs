/*
 * Base for an AI action holding its context. Start marks it started and raises OnActionStarted
 * with true; End raises OnActionFinished with the result field, which stays false unless a
 * subclass sets it.
 */
using Evrivik.RCTM.Core.AI;
using System;

namespace Evrivik.RCTM.Core.AI
{
	public abstract class Action : IDisposable
	{
		public IActionContext actionContext;
		protected bool result;
		protected bool started;

		public Action(IActionContext context)
		{
			actionContext = context;
			result = false;
		}

		public event System.Action<bool> OnActionStarted;
		public event System.Action<bool> OnActionFinished;

		public bool Started { get { return started; } }

		public virtual void Start()
		{
			started = true;
			if (OnActionStarted != null)
				OnActionStarted.Invoke (true);
		}

		public virtual void End()
		{
			if (OnActionFinished != null)
				OnActionFinished.Invoke (result);
		}

		public virtual void Dispose()
		{
			actionContext = null;
		}

	}

}
