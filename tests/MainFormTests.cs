/*
 * Drives MainForm end to end against a calendar saved by a separate Model: the list reflects date
 * order, and Add, Edit and Delete change both the model and the list.
 */
using System;
using Xunit;

namespace AppUpdate.Tests
{
	public class MainFormTests : CalendarFolder
	{
		private static string ItemText( MainForm a_form, int a_index )
		{
			return ( (DisplayText)a_form.m_list.Items[a_index] ).Str;
		}

		[Fact]
		public void WindowListsSavedCalendarAndAddsEditsAndDeletes()
		{
			Model model = Load();
			model.EventAdd( NewEvent( model, "later", DateTime.Now.AddDays( 20 ), valRepetition.Never, valNotification.Never, 0 ), false );
			model.EventAdd( NewEvent( model, "sooner", DateTime.Now.AddDays( 2 ), valRepetition.Never, valNotification.Never, 0 ), false );
			model.SerilizeOut();

			MainForm form = new MainForm();
			// Covers an assertion failing before Close, which would otherwise leave the model's
			// finalizer to save.
			GC.SuppressFinalize( form.m_model );
			form.Show();
			Assert.Equal( 2, form.m_list.Items.Count );
			Assert.EndsWith( " sooner", ItemText( form, 0 ) );
			Assert.EndsWith( " later", ItemText( form, 1 ) );

			form.m_desc.Text = "added";
			form.m_dateTime.Value = DateTime.Now.AddDays( 1 );
			form.m_add.PerformClick();
			Assert.Equal( 3, form.m_model.EventCount() );
			// Dated one day ahead, the new event sorts ahead of both saved ones.
			Assert.EndsWith( " added", ItemText( form, 0 ) );

			form.m_list.SelectedIndex = 0;
			Assert.Equal( "added", form.m_desc.Text );
			form.m_desc.Text = "edited";
			form.m_edit.PerformClick();
			Assert.Equal( "edited", form.m_model.EventGet( 0 ).GetDesc() );
			Assert.EndsWith( " edited", ItemText( form, 0 ) );

			// Selected again because the list rebuild after the edit cleared the selection.
			form.m_list.SelectedIndex = 0;
			form.m_delete.PerformClick();
			Assert.Equal( 2, form.m_model.EventCount() );
			Assert.EndsWith( " sooner", ItemText( form, 0 ) );
			form.Close();
		}
	}
}
