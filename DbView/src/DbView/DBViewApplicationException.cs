/*
 * Defines an application exception type whose constructors pass an optional message and inner
 * exception straight to ApplicationException.
 */
#region USING DIRECTIVES
using System;
#endregion

namespace DbView
{
	public class DbViewApplicationException : ApplicationException
	{
        #region Construction
        public DbViewApplicationException()
		{}
		public DbViewApplicationException(string message) : base(message)
		{ }
		/// <summary>
		/// Only a SystemException can be wrapped here, so another ApplicationException cannot be
		/// passed as the inner exception.
		/// </summary>
		public DbViewApplicationException(string message, SystemException InnerException) : base(message,InnerException)
        { }
        #endregion
	}
}
