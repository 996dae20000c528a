using System;
using System.Runtime.Serialization;
using BrineNor.Services.Properties;

namespace BrineNor.Services
{
	/// <summary>
	/// <para>
	/// Represents a generic BrineNor.Services exception.  This class is the base for all BrineNor.Services
	/// exceptions.
	/// </para>
	/// </summary>
	[Serializable]
	public class BrineNorServiceException : Exception
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BrineNorServiceException"/> class.
		/// </summary>
		public BrineNorServiceException()
			: base(Resources.BrineNorServiceException_Message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BrineNorServiceException"/> class with a message.
		/// </summary>
		/// <param name="message">Error message.</param>
		public BrineNorServiceException(String message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BrineNorServiceException"/> class with an inner exception.
		/// </summary>
		/// <param name="innerException">Inner exception.</param>
		public BrineNorServiceException(Exception innerException)
			: base(Resources.BrineNorServiceException_Message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BrineNorServiceException"/> class with a message and
		/// inner exception.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="innerException">Inner exception.</param>
		public BrineNorServiceException(String message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BrineNorServiceException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the
		/// serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains
		/// contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///		<para>The <paramref name="info"/> parameter is a null reference.</para>
		/// </exception>
		/// <exception cref="T:System.Runtime.Serialization.SerializationException">
		///		<para>The class name is a null reference or <see cref="Exception.HResult"/> is zero.</para>
		/// </exception>
		protected BrineNorServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion
	}
}
