/*
 * Carries an operation's outcome as a success flag with an optional reason, support link and
 * support title, and ActionResult<T> adds a payload. The static members and factory methods all
 * build results through the constructors, so Reason and SupportTitle become plain strings once, at
 * creation. Implicit conversions let code return a bool, an Exception, a T or a plain result where
 * an ActionResult, ActionResult<T> or task is expected. FromActionResult re-wraps a non-generic
 * result in the generic form.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ModuleShared
{
	public class ActionResult
	{
		/// <summary>
		/// Shared instance returned by FromBool and by the implicit bool conversion, so every such
		/// result is the same object.
		/// </summary>
		[JsonIgnore]
		public static ActionResult Success { get; } = new ActionResult(true);
		[JsonIgnore]
		public static ActionResult Failure { get; } = new ActionResult(false);
		[JsonIgnore]
		public static ActionResult AccessDenied { get; } = new ActionResult(false, (RawString)"Access Denied. You do not have permission to perform this operation");

		public bool Status { get; set; }
		public string Reason { get; set; }
		public string SupportURL { get; set; }
		public string SupportTitle { get; set; }

		[JsonConstructor]
		public ActionResult() { }

		public ActionResult(bool Status)
		{
			this.Status = Status;
		}

		public ActionResult(bool Status, RawString Reason, string SupportURL = null, RawString SupportTitle = null)
		{
			this.Status = Status;
			// A null Reason or SupportTitle stays null instead of throwing.
			this.Reason = Reason?.Value;
			this.SupportURL = SupportURL;
			this.SupportTitle = SupportTitle?.Value;
		}

		public ActionResult(bool Status, FormattableString Reason, string SupportURL = null, FormattableString SupportTitle = null) {
			this.Status = Status;
			// FormattableString.ToString formats the interpolated arguments with the current
			// culture.
			this.Reason = Reason?.ToString();
			this.SupportURL = SupportURL;
			this.SupportTitle = SupportTitle?.ToString();
		}

		public static ActionResult AccessDeniedReason(FormattableString Reason)
		{
			return new ActionResult(false, Reason);
		}

		public static ActionResult AccessDeniedReason(RawString Reason)
		{
			return new ActionResult(false, Reason);
		}

		/// <summary>
		/// These factories default SupportURL to an empty string, so a failure built here has a
		/// non-null SupportURL, while AccessDeniedReason leaves it null.
		/// </summary>
		public static ActionResult FailureReason(RawString Reason, string SupportURL = "", RawString SupportTitle = null)
		{
			return new ActionResult(false, Reason, SupportURL, SupportTitle);
		}

		public static ActionResult FailureReason(FormattableString Reason, string SupportURL = "", FormattableString SupportTitle = null)
		{
			return new ActionResult(false, Reason, SupportURL, SupportTitle);
		}

		public static ActionResult FromBool(bool value)
		{
			return value ? Success : Failure;
		}

		public static implicit operator ActionResult(bool r)
		{
			return FromBool(r);
		}

		/// <summary>
		/// Lets a non-async method declared to return Task&lt;ActionResult&gt; return a plain
		/// result, wrapped in an already completed task.
		/// </summary>
		public static implicit operator Task<ActionResult>(ActionResult r)
		{
			return Task.FromResult(r);
		}

		/// <summary>
		/// Only the exception's message is kept; its type and stack trace are dropped.
		/// </summary>
		public static implicit operator ActionResult(Exception ex)
		{
			return FailureReason((RawString)ex.Message);
		}

		public override string ToString()
		{
			// For example, Status false with Reason "Disk full" gives "Failure - Disk full", and
			// true with no reason gives "Success".
			return (Status ? "Success" : "Failure") + (String.IsNullOrEmpty(Reason) ? "" : " - " + Reason);
		}
	}
	public class ActionResult<T> : ActionResult
	{
		public T Result { get; set; }

		[JsonConstructor]
		public ActionResult() { }

		public ActionResult(bool Status, T Result) : base(Status)
		{
			this.Result = Result;
		}

		public ActionResult(bool Status, T Result, RawString Reason, string SupportURL = null, RawString SupportTitle = null) : base(Status, Reason, SupportURL, SupportTitle)
		{
			this.Result = Result;
		}

		public ActionResult(bool Status, T Result, FormattableString Reason, string SupportURL = null, FormattableString SupportTitle = null) : base(Status, Reason, SupportURL, SupportTitle) {
			this.Result = Result;
		}

		/// <summary>
		/// Copies original's status and support fields into a new generic result, passing the
		/// strings back through RawString so the base constructor can read them.
		/// </summary>
		public static ActionResult<T> FromActionResult(ActionResult original, T value)
		{
			return new ActionResult<T>(original.Status, value, (RawString)original.Reason, original.SupportURL, (RawString)original.SupportTitle);
		}

		public static ActionResult<T> FromActionResult(ActionResult original)
		{
			return new ActionResult<T>(original.Status, default(T), (RawString)original.Reason, original.SupportURL, (RawString)original.SupportTitle);
		}

		public static ActionResult<T> Failure(T value)
		{
			// Qualified with ActionResult because inside this class the bare name Failure resolves
			// to this method, not to the base property.
			return FromActionResult(ActionResult.Failure, value);
		}

		public static ActionResult<T> Success(T value)
		{
			return FromActionResult(ActionResult.Success, value);
		}

		public static ActionResult<T> FailureReason(RawString Reason, T value)
		{
			return FromActionResult(ActionResult.FailureReason(Reason), value);
		}

		public static ActionResult<T> FailureReason(FormattableString Reason, T value)
		{
			return FromActionResult(ActionResult.FailureReason(Reason), value);
		}

		public static ActionResult<T> FailureReason(RawString Reason)
		{
			return FromActionResult(ActionResult.FailureReason(Reason), default(T));
		}

        public static ActionResult<T> FailureReason(RawString Reason, string SupportURL, RawString SupportTitle = null)
        {
            return FromActionResult(ActionResult.FailureReason(Reason, SupportURL, SupportTitle), default(T));
        }

        public static ActionResult<T> FailureReason(FormattableString Reason)
        {
			return FromActionResult(ActionResult.FailureReason(Reason), default(T));
		}

        public static ActionResult<T> FailureReason(FormattableString Reason, string SupportURL, FormattableString SupportTitle = null) {
            return FromActionResult(ActionResult.FailureReason(Reason, SupportURL, SupportTitle), default(T));
        }

        public static ActionResult<T> AccessDeniedReason(RawString Reason)
		{
			return FromActionResult(new ActionResult(false, Reason), default(T));
		}

		public static ActionResult<T> AccessDeniedReason(FormattableString Reason)
		{
			return FromActionResult(new ActionResult(false, Reason), default(T));
		}

		/// <summary>
		/// Ignores Status, so a failed result converts to whatever Result holds, which is
		/// default(T) for the FailureReason overloads that take no value.
		/// </summary>
		public static implicit operator T(ActionResult<T> source)
		{
			return source.Result;
		}

		/// <summary>
		/// Any T assigned to an ActionResult&lt;T&gt; becomes a success.
		/// </summary>
		public static implicit operator ActionResult<T>(T source)
		{
			return Success(source);
		}

		public static implicit operator Task<ActionResult<T>>(ActionResult<T> r)
		{
			return Task.FromResult(r);
		}
	}
}
