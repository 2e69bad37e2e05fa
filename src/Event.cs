/*
 * Defines a serializable event record holding a description, date-time, repetition, notification
 * lead, event type, asap flag and age, plus an edit status and a list of machine ids already
 * notified. Events sort by date-time through IComparable, so collections of them can be ordered
 * chronologically. Fields are read and written through get/set methods or properties, none of
 * which validate their input.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace AppUpdate
{
	enum valNotification
	{
		Never = 0,
		min15,
		hour1,
		day1,
		day3,
		week1,
		month1
	}
	enum valRepetition
	{
		Never = 0,
		week1,
		days28,
		month1,
		month2,
		month3,
		month6,
		year1
	}
	enum valEventType
	{
		Normal = 0,
		Birthday,
		memsesinterval,
		asap
	}

	[Serializable]
	class Event : IComparable
	{
		private string m_id;
		private string m_descr;
		private DateTime m_dateTime;
		private valRepetition m_repetition;
		private valNotification m_notification;
		private EditStatus m_status;
		private valEventType m_eventType;
		private bool m_asap;
		private decimal m_age;
		/// <summary>
		/// Created at declaration so every constructor, including the empty one, starts with an
		/// empty list rather than null.
		/// </summary>
		private ArrayList m_arrayNotifyDone = new ArrayList();

		public enum EditStatus
		{
			EVENT_NEW = 0,
			EVENT_EDITED = 1,
			EVENT_DELETED = 2,
			EVENT_OLD = 3,
			EVENT_REPEATED = 4
		};

		public Event()
		{
		}

		/// <summary>
		/// Copies everything except m_status and m_arrayNotifyDone, so the copy starts as
		/// EVENT_NEW, the zero default, with no machines marked notified.
		/// </summary>
		public Event( Event a_event )
		{
			m_id = a_event.Id;
			m_descr = a_event.GetDesc();
			m_dateTime = a_event.GetDateTime();
			m_repetition = a_event.getRepetition();
			m_notification = a_event.getNotification();
			m_eventType = a_event.getEventType();
			m_asap = a_event.Asap;
			m_age = a_event.Age;
		}

		public Event( string a_id, string a_descr, DateTime a_dateTime, 
			valRepetition a_repetition, valNotification a_notification, valEventType a_eventType,
			bool a_asap, decimal a_age )
		{
			m_id = a_id;
			m_descr = a_descr;
			m_dateTime = a_dateTime;
			m_repetition = a_repetition;
			m_notification = a_notification;
			m_eventType = a_eventType;
			m_asap = a_asap;
			m_age = a_age;
		}

		/// <summary>
		/// Compares by date-time alone, so two events at the same moment return 0 whatever their
		/// description; a null or non-Event argument fails the is test and throws.
		/// </summary>
		public int CompareTo( object a_object )
		{
			if( a_object is Event )
			{
				Event theEvent = (Event)a_object;

				return m_dateTime.CompareTo( theEvent.m_dateTime );
			}

			throw new ArgumentException( "object is not an Event" );
		}

		public string Id
		{
			get
			{
				return m_id;
			}

			set
			{
				m_id = value;
			}
		}

		public string GetDesc()
		{
			return m_descr;
		}
		public void SetDesc( string a_desc )
		{
			m_descr = a_desc;
		}
		public valEventType getEventType()
		{
			return m_eventType;
		}
		public void setEventType( valEventType a_type )
		{
			m_eventType = a_type;
		}
		public DateTime GetDateTime()
		{
			return m_dateTime;
		}
		public void SetDateTime( DateTime a_timedate )
		{
			m_dateTime = a_timedate;
		}
		public valRepetition getRepetition()
		{
			return m_repetition;
		}
		public void setRepetition( valRepetition a_repetition )
		{
			m_repetition = a_repetition;
		}
		public valNotification getNotification()
		{
			return m_notification;
		}
		public void setNotification( valNotification a_notification )
		{
			m_notification = a_notification;
		}
		public EditStatus getStatus()
		{
			return m_status;
		}
		public void SetStatus( EditStatus a_status )
		{
			m_status = a_status;
		}
		/// <summary>
		/// Linear scan using string equality on contents; an empty list returns false.
		/// </summary>
		public bool GetNotifyDone( string a_machineId )
		{
			for ( int i = 0; i < m_arrayNotifyDone.Count; i++ )
			{
				if ( ( string )m_arrayNotifyDone[i] == a_machineId )
					return true;
			}

			return false;
		}
		/// <summary>
		/// No duplicate check, so marking the same machine twice adds a second entry, which
		/// GetNotifyDone still reports as true.
		/// </summary>
		public void SetNotifyDone( string a_machineId )
		{
			m_arrayNotifyDone.Add( a_machineId );
		}
		public bool Asap
		{
			get
			{
				return m_asap;
			}

			set
			{
				m_asap = value;
			}
		}
		public decimal Age
		{
			get
			{
				return m_age;
			}
			
			set
			{
				m_age = value;
			}
		}
		public void Trace()
		{
			Debug.WriteLine( m_dateTime.ToString() + " " + m_descr );
		}
	}
}
