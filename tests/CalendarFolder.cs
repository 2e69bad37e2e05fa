using System;
using System.IO;
using Xunit;

// Every test points ApplicationData at a folder of its own, so they must not run side by side.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace AppUpdate.Tests
{
	/// <summary>
	/// Points ApplicationData (XDG_CONFIG_HOME under Mono) at a new temporary folder for one test,
	/// so the calendar that Model reads and writes is the test's own.
	/// </summary>
	public abstract class CalendarFolder : IDisposable
	{
		private string m_folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

		protected CalendarFolder()
		{
			Directory.CreateDirectory( m_folder );
			Environment.SetEnvironmentVariable( "XDG_CONFIG_HOME", m_folder );
		}

		/// <summary>
		/// ~Model() saves too; a Model left to the finalizer could write into a later test's folder.
		/// </summary>
		internal static Model Load()
		{
			Model model = new Model();
			GC.SuppressFinalize( model );
			return model;
		}

		internal static Event NewEvent( Model a_model, string a_descr, DateTime a_dateTime,
			valRepetition a_repetition, valNotification a_notification, decimal a_age )
		{
			return new Event( a_model.getNewId(), a_descr, a_dateTime, a_repetition, a_notification,
				valEventType.Normal, false, a_age );
		}

		public void Dispose()
		{
			Directory.Delete( m_folder, true );
		}
	}
}
