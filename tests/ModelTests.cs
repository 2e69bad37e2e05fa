/*
 * Checks Model on its own: repeating events and their generated occurrences, edit and delete of a
 * base event together with them, and a saved calendar and its reminder marks read back.
 */
using System;
using Xunit;

namespace AppUpdate.Tests
{
	public class ModelTests : CalendarFolder
	{
		[Fact]
		public void AddRepeatingEventAddsItsNextOccurrences()
		{
			Model model = Load();
			DateTime date = DateTime.Now.AddMonths( -3 );
			Event birthday = NewEvent( model, "birthday", date, valRepetition.year1, valNotification.Never, 30 );
			model.EventAdd( birthday, true );

			// A yearly event three months in the past gets one occurrence a year after its start,
			// with id suffix "-0" and an age one higher, 30 to 31.
			Assert.Equal( 2, model.EventCount() );
			Event repeated = model.EventGet( 1 );
			Assert.Equal( birthday.Id + "-0", repeated.Id );
			Assert.Equal( date.AddYears( 1 ), repeated.GetDateTime() );
			Assert.Equal( 31, repeated.Age );

			// A start more than one period back still gets its next occurrence, with the years counted.
			DateTime born = DateTime.Now.AddYears( -3 ).AddMonths( 3 );
			Event older = NewEvent( model, "older", born, valRepetition.year1, valNotification.Never, 0 );
			model.EventAdd( older, true );
			// Born 2 years 9 months ago, so the next anniversary is 3 years after the start and
			// the age reads 3.
			Assert.Equal( born.AddYears( 3 ), model.EventGet( older.Id + "-0" ).GetDateTime() );
			Assert.Equal( 3, model.EventGet( older.Id + "-0" ).Age );

			// Every 28 days adds the next twelve.
			DateTime start = DateTime.Now.AddDays( -3 );
			Event interval = NewEvent( model, "interval", start, valRepetition.days28, valNotification.Never, 0 );
			model.EventAdd( interval, true );
			// The 2 + 2 events so far, plus the interval event and its twelve occurrences, make
			// 17.
			Assert.Equal( 17, model.EventCount() );
			// Suffix -11 is the twelfth occurrence, at start + 12 × 28 = 336 days.
			Assert.Equal( start.AddDays( 12 * 28 ), model.EventGet( interval.Id + "-11" ).GetDateTime() );
		}

		[Fact]
		public void EditKeepsIdAndRebuildsRepetitionFromNewDate()
		{
			Model model = Load();
			Event original = NewEvent( model, "old", DateTime.Now.AddMonths( -3 ), valRepetition.year1, valNotification.Never, 0 );
			model.EventAdd( original, true );
			DateTime newDate = DateTime.Now.AddMonths( -1 );

			// The new event's empty id is not kept: the base event keeps its own id at index 0,
			// and its one occurrence moves to a year after the new date.
			model.EventEdit( model.EventGet( 1 ), new Event( "", "new", newDate, valRepetition.year1,
				valNotification.Never, valEventType.Normal, false, 0 ) );

			Assert.Equal( 2, model.EventCount() );
			Assert.Equal( original.Id, model.EventGet( 0 ).Id );
			Assert.Equal( "new", model.EventGet( 0 ).GetDesc() );
			Assert.Equal( original.Id + "-0", model.EventGet( 1 ).Id );
			Assert.Equal( newDate.AddYears( 1 ), model.EventGet( 1 ).GetDateTime() );
		}

		[Fact]
		public void DeleteRemovesEventWithItsRepetition()
		{
			Model model = Load();
			Event monthly = NewEvent( model, "monthly", DateTime.Now.AddDays( -3 ), valRepetition.month1, valNotification.Never, 0 );
			model.EventAdd( monthly, true );
			Assert.Equal( 2, model.EventCount() );

			model.EventRemove( monthly.Id );

			// Removing by the base id also drops its occurrence, which leaves none.
			Assert.Equal( 0, model.EventCount() );
		}

		[Fact]
		public void SavedCalendarReadsBackSortedWithTrialAndLaterIds()
		{
			Model model = Load();
			// Added later-first yet read back sooner-first, so the reloaded list is in date order.
			model.EventAdd( NewEvent( model, "later", DateTime.Now.AddDays( 20 ), valRepetition.Never, valNotification.Never, 0 ), false );
			model.EventAdd( NewEvent( model, "sooner", DateTime.Now.AddDays( 2 ), valRepetition.Never, valNotification.Never, 0 ), false );
			model.SerilizeOut();

			Model loaded = Load();

			Assert.Equal( 2, loaded.EventCount() );
			Assert.Equal( "sooner", loaded.EventGet( 0 ).GetDesc() );
			Assert.Equal( "later", loaded.EventGet( 1 ).GetDesc() );
			Assert.True( loaded.checkTrial() );
			// After a reload, the first ten characters of a new id still read above 2, past the
			// two ids used before saving.
			Assert.True( Convert.ToInt32( loaded.getNewId().Substring( 0, 10 ) ) > 2 );
		}

		[Fact]
		public void ReminderIsDueWithinItsTimeAndStaysDoneAfterReload()
		{
			Model model = Load();
			Event due = NewEvent( model, "due", DateTime.Now.AddHours( 12 ), valRepetition.Never, valNotification.day1, 0 );
			Event early = NewEvent( model, "early", DateTime.Now.AddDays( 2 ), valRepetition.Never, valNotification.day1, 0 );
			Event past = NewEvent( model, "past", DateTime.Now.AddHours( -1 ), valRepetition.Never, valNotification.day1, 0 );
			// With a one-day reminder, 12 hours ahead is due, 2 days ahead is too early, and an
			// hour past is no longer due.
			Assert.True( model.CheckNotification( due ) );
			Assert.False( model.CheckNotification( early ) );
			Assert.False( model.CheckNotification( past ) );

			model.EventAdd( due, true );
			model.EventAdd( early, true );
			model.SetNotifyDone( due.Id );
			Assert.True( model.GetNotifyDone( due.Id ) );
			Assert.False( model.GetNotifyDone( early.Id ) );
			model.SerilizeOut();

			Model loaded = Load();
			Assert.Equal( valNotification.day1, loaded.EventGet( due.Id ).getNotification() );
			// The done mark is kept per id and survives the save, while the unmarked event stays
			// unmarked.
			Assert.True( loaded.GetNotifyDone( due.Id ) );
			Assert.False( loaded.GetNotifyDone( early.Id ) );
		}
	}
}
