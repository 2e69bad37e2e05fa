/*
 * Builds the calendar window over a Model, which is loaded in the constructor and saved when the
 * window closes. The list shows events in the model's index order. Each list item carries that
 * index, so a selection maps straight back to EventGet, and every Add, Edit or Delete rebuilds the
 * whole list because the indexes shift. Selecting an item copies its event into the editing
 * fields, and the buttons build a new Event from those fields. Reminders are checked when the
 * window is first shown and then every minute on a timer, and each event id shows its reminder
 * once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AppUpdate
{
	/// <summary>
	/// The window over Model: the events in the model's order, the fields of one event, Add, Edit
	/// and Delete, and a reminder check once when the window opens and then every minute.
	/// </summary>
	class MainForm : Form
	{
		/// <summary>
		/// Internal rather than private because the tests set these fields and click these buttons
		/// directly.
		/// </summary>
		internal Model m_model;
		internal ListBox m_list = new ListBox();
		internal TextBox m_desc = new TextBox();
		internal DateTimePicker m_dateTime = new DateTimePicker();
		internal ComboBox m_repetition = new ComboBox();
		internal ComboBox m_notification = new ComboBox();
		internal ComboBox m_eventType = new ComboBox();
		internal CheckBox m_asap = new CheckBox();
		internal NumericUpDown m_age = new NumericUpDown();
		internal Button m_add = new Button();
		internal Button m_edit = new Button();
		internal Button m_delete = new Button();
		private Timer m_timer = new Timer();

		public MainForm()
		{
			m_model = new Model();
			m_model.Trace();

			Text = "birthcal " + NotifoDefines.APP_VERSION;
			if( m_model.checkTrial() )
			{
				Text += " (trial)";
			}
			ClientSize = new Size( 570, 300 );

			m_list.SetBounds( 10, 10, 340, 280 );
			// Shows each DisplayText item's Str, while its Val holds the model index set in
			// FillList.
			m_list.DisplayMember = "Str";
			m_list.SelectedIndexChanged += new EventHandler( ListSelected );
			m_desc.SetBounds( 360, 10, 200, 20 );
			m_dateTime.SetBounds( 360, 40, 200, 20 );
			m_dateTime.Format = DateTimePickerFormat.Custom;
			m_dateTime.CustomFormat = "yyyy-MM-dd HH:mm";
			FillCombo( m_repetition, typeof( valRepetition ), "Repeat ", 70 );
			FillCombo( m_notification, typeof( valNotification ), "Remind ", 100 );
			FillCombo( m_eventType, typeof( valEventType ), "Type ", 130 );
			m_asap.Text = "Asap";
			m_asap.SetBounds( 360, 160, 60, 20 );
			m_age.SetBounds( 430, 160, 60, 20 );
			m_age.Maximum = 1000;
			m_add.Text = "Add";
			m_add.SetBounds( 360, 200, 60, 25 );
			m_add.Click += new EventHandler( AddClick );
			m_edit.Text = "Edit";
			m_edit.SetBounds( 430, 200, 60, 25 );
			m_edit.Click += new EventHandler( EditClick );
			m_delete.Text = "Delete";
			m_delete.SetBounds( 500, 200, 60, 25 );
			m_delete.Click += new EventHandler( DeleteClick );
			Controls.AddRange( new Control[] { m_list, m_desc, m_dateTime, m_repetition, m_notification,
				m_eventType, m_asap, m_age, m_add, m_edit, m_delete } );
			FillList();

			// 60000 ms is one minute between reminder checks.
			m_timer.Interval = 60000;
			m_timer.Tick += new EventHandler( CheckReminders );
			m_timer.Start();
		}

		/// <summary>
		/// Fills a combo with one item per enum value, in Enum.GetValues order, which is ascending
		/// by value. Each item is labelled with the prefix and the value's name, so "Repeat " with
		/// Never gives "Repeat Never". The combo is placed at the given top.
		/// </summary>
		private static void FillCombo( ComboBox a_combo, Type a_enum, string a_label, int a_top )
		{
			a_combo.DropDownStyle = ComboBoxStyle.DropDownList;
			a_combo.DisplayMember = "Str";
			a_combo.SetBounds( 360, a_top, 200, 20 );
			foreach( object value in Enum.GetValues( a_enum ) )
			{
				a_combo.Items.Add( new DisplayText( a_label + value, Convert.ToUInt32( value ) ) );
			}
			// Starting on the first item means SelectedVal has an item to cast even when Add is
			// clicked before anything is chosen.
			a_combo.SelectedIndex = 0;
		}

		private void FillList()
		{
			m_list.Items.Clear();
			for( int index = 0; index < m_model.EventCount(); index++ )
			{
				// Val is the event's position in the model, not its id, so the items go stale as
				// soon as the model changes.
				m_list.Items.Add( new DisplayText( EventText( m_model.EventGet( index ) ), (UInt32)index ) );
			}
		}

		private static string EventText( Event a_event )
		{
			return a_event.GetDateTime().ToString( "yyyy-MM-dd HH:mm" ) + " " + a_event.GetDesc();
		}

		private Event Selected()
		{
			DisplayText item = (DisplayText)m_list.SelectedItem;
			// Null when nothing is selected, and then Edit and Delete do nothing.
			return item == null ? null : m_model.EventGet( (int)item.Val );
		}

		private static UInt32 SelectedVal( ComboBox a_combo )
		{
			return ( (DisplayText)a_combo.SelectedItem ).Val;
		}

		private Event EventFromFields( string a_id )
		{
			// a_id is the only value not read from the fields: Add passes a fresh id, and Edit
			// passes the selected event's own id.
			return new Event( a_id, m_desc.Text, m_dateTime.Value, (valRepetition)SelectedVal( m_repetition ),
				(valNotification)SelectedVal( m_notification ), (valEventType)SelectedVal( m_eventType ),
				m_asap.Checked, m_age.Value );
		}

		private void ListSelected( object a_sender, EventArgs a_args )
		{
			Event event1 = Selected();
			if( event1 != null )
			{
				// The combo boxes hold every enum value in order, so an index is its value
				m_desc.Text = event1.GetDesc();
				m_dateTime.Value = event1.GetDateTime();
				m_repetition.SelectedIndex = (int)event1.getRepetition();
				m_notification.SelectedIndex = (int)event1.getNotification();
				m_eventType.SelectedIndex = (int)event1.getEventType();
				m_asap.Checked = event1.Asap;
				m_age.Value = event1.Age;
			}
		}

		private void AddClick( object a_sender, EventArgs a_args )
		{
			// As the model tests show, passing true also adds the repeating occurrences.
			m_model.EventAdd( EventFromFields( m_model.getNewId() ), true );
			FillList();
		}

		private void EditClick( object a_sender, EventArgs a_args )
		{
			Event event1 = Selected();
			if( event1 != null )
			{
				m_model.EventEdit( event1, EventFromFields( event1.Id ) );
				FillList();
			}
		}

		private void DeleteClick( object a_sender, EventArgs a_args )
		{
			Event event1 = Selected();
			if( event1 != null )
			{
				m_model.EventRemove( event1.Id );
				FillList();
			}
		}

		private void CheckReminders( object a_sender, EventArgs a_args )
		{
			for( int index = 0; index < m_model.EventCount(); index++ )
			{
				Event event1 = m_model.EventGet( index );
				// Fires only when the model reports the event due and it is not yet marked done,
				// so each id gets one reminder.
				if( m_model.CheckNotification( event1 ) && !m_model.GetNotifyDone( event1.Id ) )
				{
					// The event is marked before the modal box opens, so a later check skips it
					// even while the box is still up.
					m_model.SetNotifyDone( event1.Id );
					MessageBox.Show( EventText( event1 ), Text );
				}
			}
		}

		protected override void OnShown( EventArgs a_args )
		{
			base.OnShown( a_args );
			// Checks at once instead of waiting a minute for the first tick.
			CheckReminders( this, a_args );
		}

		protected override void OnFormClosed( FormClosedEventArgs a_args )
		{
			m_model.SerilizeOut();
			// Saved: ~Model() would save again at exit, where Console may already be gone mid-write.
			GC.SuppressFinalize( m_model );
			base.OnFormClosed( a_args );
		}
	}
}
