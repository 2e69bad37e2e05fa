/*
 * Keeps the program's events in memory and persists them as a gzip-compressed binary file in the
 * user's application data folder: the constructor loads it, and EventEdit or the finalizer writes
 * it back. Saving serializes a count, the events that are not generated repetitions, and then the
 * trial flag into a temporary .bin file, gzips it and deletes the .bin; loading reverses these
 * steps in the same order. Adding an event with a repetition also creates dated copies marked
 * EVENT_REPEATED whose ids end in "-n". These copies are not saved and are rebuilt through
 * EventAdd on every load. New ids are a ten-digit counter plus a machine id, and the counter
 * resumes from the highest number found in the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using System.Diagnostics;
using System.Timers;
using System.IO.Compression;


namespace AppUpdate
{
	/// <summary>
	/// Model is a container class for Event objects.
	/// </summary>
	internal class Model
	{
		/// <summary>
		/// Holds both the original events and their generated repeated copies. ArrayList.Sort
		/// orders them with the Event type's own comparison.
		/// </summary>
		ArrayList m_array = new ArrayList();
		/// <summary>
		/// Receives originals removed through EventRemove, marked EVENT_DELETED. SerilizeOut does
		/// not write this list.
		/// </summary>
		ArrayList m_arrayDeleted = new ArrayList();
		/// <summary>
		/// Last counter value used for ids. getEventNo increments it before use, and SerilizeIn
		/// sets it to the highest stored number plus one. So with a highest stored id of 0000000007
		/// the field becomes 8 and the next new id starts 0000000009.
		/// </summary>
		private int m_idNo;
		private bool trial = true;
		/// <summary>
		/// Set from the compressed file's creation time before the existence check, so it is
		/// assigned even when no file exists yet.
		/// </summary>
		public DateTime createDatetime;

		public Model() 
		{
			// Loading in the constructor means the list, id counter and trial flag are ready
			// before any other call.
			SerilizeIn();
		}

		~Model()
		{
			// Saves again when the object is finalized, which happens at garbage collection time
			// rather than at a fixed point.
			SerilizeOut();
		}

		public void SerilizeOut()
		{
			string file_dir;
			file_dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			file_dir += @"\birthcal";
			System.IO.Directory.CreateDirectory(file_dir);

			string file_name;
			file_name = file_dir + @"\birthcal.gz";

			string file_nameBin;
			file_nameBin = file_dir + @"\birthcal.bin";

			BinaryFormatter bf = new BinaryFormatter();
			System.IO.Stream stream = new System.IO.FileStream(
				file_nameBin,
				System.IO.FileMode.Create,
				System.IO.FileAccess.Write,
				System.IO.FileShare.None);
		
			// The stored count must equal the number of events serialized, because SerilizeIn
			// reads exactly that many before it reads the trial flag. For example, three originals
			// with five repeated copies store 3.
			int arraySize = 0;
			// Count carefully since Repeated events will not be saved
			Event event1 = null;
			for (int index = 0; index < m_array.Count; index++)
			{
				event1 = (Event) m_array[index];
				if (event1.getStatus() != Event.EditStatus.EVENT_REPEATED)
				{
					arraySize++;
				}		  
			}
			bf.Serialize(stream, arraySize);
		
			for (int index = 0; index < m_array.Count; index++)
			{
				event1 = (Event) m_array[index];
			    if (event1.getStatus() != Event.EditStatus.EVENT_REPEATED)
				{
				  bf.Serialize(stream, event1);
				}		  
			}
			// The flag is written after the events because SerilizeIn deserializes it in that
			// position.
			bf.Serialize(stream, trial);
			stream.Close();


			// Only the .gz file remains on disk afterwards. The uncompressed .bin exists just for
			// the length of the save.
			CompressFile(file_nameBin, file_name);
			File.Delete(file_nameBin);  
		}
		public static void CompressFile(string a_inFile, string a_outFile)
		{
			FileStream sourceFile = File.OpenRead(a_inFile);
			FileStream destFile = File.Create(a_outFile);

			// The whole input is read into one buffer sized to the file length, then written
			// through the gzip stream in a single call.
			byte[] buffer = new byte[sourceFile.Length];
			sourceFile.Read(buffer, 0, buffer.Length);

			// Disposing the GZipStream flushes the compressed data and gzip trailer into destFile.
			using (GZipStream output = new GZipStream(destFile,
				CompressionMode.Compress))
			{
				Console.WriteLine("Compressing {0} to {1}.", sourceFile.Name,
					destFile.Name);

					output.Write(buffer, 0, buffer.Length);
			}

			// Close the files.
			sourceFile.Close();
			destFile.Close();
		}

		private void SerilizeIn()
		{
			string file_dir;
			file_dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			file_dir += @"\birthcal";
			System.IO.Directory.CreateDirectory(file_dir);

			string file_name;
			file_name = file_dir + @"\birthcal.gz";

			string file_nameBin;
			file_nameBin = file_dir + @"\birthcal.bin";

			createDatetime = File.GetCreationTime(file_name);
			if (File.Exists(file_name))
			{
				// Expands the stored data into the temporary .bin file, which the BinaryFormatter
				// reads below.
				UncompressFile(file_name, file_nameBin);
			}

			BinaryFormatter bf = new BinaryFormatter();

			// OpenOrCreate lets a first run with no saved data create an empty file. The length
			// check then skips all reading, leaving the list empty and trial true.
			System.IO.Stream stream = new System.IO.FileStream(
				file_nameBin,
				System.IO.FileMode.OpenOrCreate,
				System.IO.FileAccess.Read,
				System.IO.FileShare.Read);

			if (stream.Length > 0)
			{
				int arraySize;
				arraySize = (int)bf.Deserialize(stream);
				Debug.WriteLine("Number of event: " + arraySize.ToString());
				
				string idNo;
				idNo = "0";

				int idNoThis = 0;
				int idNoMax = 0;
				for (int index = 0; index < arraySize; index++)
				{  
									
					Event event1;
					event1 = (Event) bf.Deserialize(stream);
					// Repetition and notification values above year1 and month1 are clamped down
					// to them by comparing the enums' underlying values.
					if (event1.getRepetition() > valRepetition.year1)
					{
						event1.setRepetition(valRepetition.year1);
					}
					if (event1.getNotification() > valNotification.month1)
					{  
						event1.setNotification(valNotification.month1);
					}

					// Sorting is deferred to a single Sort after the loop. EventAdd sets EVENT_NEW
					// and generates repeated copies, then the next line overrides the original's
					// status to EVENT_OLD.
					EventAdd(event1, false);
					event1.SetStatus(Event.EditStatus.EVENT_OLD);

					// Max ID
					if (event1.Id.Length > 0)
					{
						// The first ten characters are the zero-padded counter, so "0000000042-X"
						// yields 42.
						idNo = event1.Id.Substring(0,10);
						idNoThis = Convert.ToInt32(idNo);
						if (idNoThis > idNoMax)
						{
							idNoMax = idNoThis;
						}
					}  
					else
					{
						idNo = "0";
						Debug.WriteLine("Error - Problems in input file, cannot read previous id");
					}
				}
				m_idNo = idNoMax;
				m_idNo++;

				trial = (bool) bf.Deserialize(stream);

			}

			stream.Close();
			m_array.Sort();

			if (File.Exists(file_nameBin))
			{
				File.Delete(file_nameBin); 
			}
		}
		
		public static void UncompressFile(string a_inFile, string a_outFile)
		{
			// A 4 MB chunk buffer. Decompression loops until Read returns 0, so larger data is
			// copied in several passes.
			byte[] dataBuffer = new byte[4194304];
			int bytesRead;

			FileStream sourceFile = File.OpenRead(a_inFile);
			FileStream destFile = File.Create(a_outFile);

			GZipStream decompressionStream = new GZipStream(sourceFile,
				CompressionMode.Decompress);

			try
			{
				Console.WriteLine("Decompressing {0} to {1}.", sourceFile.Name,
					destFile.Name);
				bytesRead = decompressionStream.Read(dataBuffer, 0, 
					dataBuffer.Length);

				while (bytesRead > 0)
				{
					destFile.Write(dataBuffer, 0, bytesRead);
					bytesRead = decompressionStream.Read(dataBuffer, 0,
						dataBuffer.Length);
				}
			
			}

			finally
			{
				// Station file streams need to be closed mannually, otherwise causes
				// memory leak problem.
				if (decompressionStream != null)
					decompressionStream.Dispose();
				destFile.Close();
			}

			sourceFile.Close();
		}

		public void EventAdd(Event a_event, bool a_do_sort)
		{
			System.TimeSpan validDelta;
			// ASAP events are re-dated to one hour from now before anything else happens.
			if (a_event.Asap)
			{
				validDelta= new System.TimeSpan( 1, 0, 0 );
				a_event.SetDateTime(DateTime.Now + validDelta);
			}
			int index = EventIndex(a_event.Id);
			// Only an id not already in the list is added. A duplicate id shows a message box and
			// leaves the list unchanged.
			if (index == -1)
			{
				a_event.SetStatus(Event.EditStatus.EVENT_NEW);
				m_array.Add(a_event);
				EventAddRepetitionElements(a_event);
				if (a_do_sort)
				{
					m_array.Sort();
				}
			}
			else 
			{
				MessageBox.Show("Event id already exist in model: " + a_event.Id.ToString());
				Debug.WriteLine("ERROR - Event already exist");
			}
		}

		public void EventEdit(Event a_eventOld, Event a_eventNew)
		{
			// Set asap to +1 hour
			if (a_eventNew.Asap) 
			{
				TimeSpan validDelta = new System.TimeSpan( 1, 0, 0 );
				a_eventNew.SetDateTime(DateTime.Now + validDelta);
			}

			// Remove _eventOld and its repetitions, then add _eventNew with the original id
			string id = EventRemoveIncludeRepetitionElements(a_eventOld);
			if (id == "")
			{
				Debug.WriteLine("ERROR - Could not receive original id");
				return;
			}

			a_eventNew.SetStatus(Event.EditStatus.EVENT_EDITED);
			a_eventNew.Id = id;				
			// The edited event keeps the original id, gets new repeated copies, and is saved to
			// disk at once.
			m_array.Add(a_eventNew);
	
			if (a_eventNew.getRepetition() != valRepetition.Never)
			{
				EventAddRepetitionElements(a_eventNew);
			}	
		  	
			m_array.Sort();
			SerilizeOut();
		}

		/// <summary>
		/// Removes event id + all possible repeated events
		/// </summary>
		/// <param name="a_event"> Event to be removed</param>
		/// <returns> Returns original event id</returns>
		private string EventRemoveIncludeRepetitionElements(Event a_event)
		{
			string id = "";
			// go backward for better performance, the serie is sorted
			for(int index = m_array.Count - 1;index >= 0; index --)
			{
				// first remove any generated repetition events
				string id1 = ((Event)m_array[index]).Id;
				string[] arr1 = id1.Split('-');
				string[] arr2 = a_event.Id.Split('-');
				// Matches on the first two dash-separated parts, so "0000000005-PC-3" and
				// "0000000005-PC" match each other, and the original is removed together with its
				// copies.
				if (arr1[0] == arr2[0] && arr1[1] == arr2[1])
				{
					m_array.RemoveAt(index);
					// keep the orignal id
					id = (arr1[0] + "-" + arr1[1]);
				}
			}
			return id;
		}

		/// <summary>
		/// Add possible future repeated events for repeated repeating events
		/// </summary>
		/// <param name="a_event"> original event</param>
		private void EventAddRepetitionElements(Event a_event)
		{
			DateTime timeNow = DateTime.Now;	    

			// Add event repetition timing
			if (a_event.getRepetition() != valRepetition.Never)
			{
				int repeatCounter = 0;
				int repeatingCounter = 0;
				int repeatingMax = 1;
				bool reachTimeNow = false;
				DateTime eventdate = a_event.GetDateTime();		

				// This is a temporary fix - for some events I do not use create new events in the future, use only 12
				if (a_event.getRepetition() == valRepetition.days28)
				{
					repeatingMax = 12;	// Just add the next events
				}

				// Add events until time now is reach			
				if (a_event.getRepetition() != valRepetition.days28 && a_event.GetDateTime() > timeNow)
				{
					reachTimeNow = true;
				}
		  
				// Steps that land in the past increment neither counter. Only added copies count
				// toward repeatingMax and the limit of 99.
				while(repeatCounter < 99 && reachTimeNow == false)
				{
					bool isRepeating = true;

					// Timing
					switch(a_event.getRepetition())
					{
						case valRepetition.week1:
							eventdate = eventdate.AddDays(7);	// + 1 week
							break;
						case valRepetition.days28:
							eventdate = eventdate.AddDays(28);	// + 28 day (4 weeks)
							break;
						case valRepetition.month1:
							eventdate = eventdate.AddMonths(1);	// + 1 month
							break;
		                case valRepetition.month2:
							eventdate = eventdate.AddMonths(2); // + 2 month
							break;
						case valRepetition.month3:
							eventdate = eventdate.AddMonths(3); // + 3 month
							break;
						case valRepetition.month6:
							eventdate = eventdate.AddMonths(6); // + 6 month
							break;
						case valRepetition.year1:
							eventdate = eventdate.AddYears(1);	// + 1 year
							break;
						case valRepetition.Never:
							isRepeating = false;
							Debug.Write("Unsupported repetition");
							break;
						default:
							eventdate = eventdate.AddYears(1);
							break;
					}		

					// Add event
					if (isRepeating == true && eventdate > timeNow)
					{
						repeatingCounter ++;
						Event eventRepeat = new Event(a_event);
						eventRepeat.Id += "-" + repeatCounter ++;   
						eventRepeat.SetStatus(Event.EditStatus.EVENT_REPEATED);

						// Update numbers if year event
						if (a_event.getRepetition() == valRepetition.year1)
						{
							// A yearly copy's Age grows by the number of years between the
							// original's date and the copy's date.
							eventRepeat.Age += eventdate.Year - a_event.GetDateTime().Year;
						}
	      
						eventRepeat.SetDateTime(eventdate);
						m_array.Add(eventRepeat);

						if (repeatingCounter == repeatingMax)	// Stop when the maximum number of repetitions is added
						{
							reachTimeNow = true;
						}  
					}
					else if (isRepeating == false)
					{
						reachTimeNow = true;
					}   
				}
			}
		}

		/// <summary>
		/// Moves a "[N years]" tag to the end of the description. For example, "Party [30 years]"
		/// with Age 0 and a_updateNumber 1 sets Age to 30, cuts the text from the character before
		/// '[', and appends " [31 years]".
		/// </summary>
		private void UpdateYearNumber(ref Event a_event, int a_updateNumber)
		{

			if (a_event.getRepetition() == valRepetition.year1)
			{
				// First check if there is a age indication
				int posDesc = a_event.GetDesc().IndexOf("[");
				// The tag is parsed only when '[' is at index 2 or later and Age is still 0.
				if (posDesc > 1 && a_event.Age == 0)
				{
					int posDescEnd = a_event.GetDesc().IndexOf(" years]", posDesc);
					int numberLen = posDescEnd - posDesc - 1;
					if (numberLen > 0)
					{
						string number = a_event.GetDesc().Substring(posDesc+1, numberLen);
						a_event.Age = Convert.ToInt32(number);
					}
				}

				// Remove number if presents
				if ( posDesc > 1)
				{
					a_event.SetDesc(a_event.GetDesc().Remove(posDesc-1));
				}

				// Update text
				if (a_event.Age > 0)
				{
					decimal number = a_event.Age + a_updateNumber;
					a_event.SetDesc(a_event.GetDesc() + " [" + number.ToString() + " years]");
				}
			}
		}

		public void EventRemove(string a_eventId)
		{
			int index = this.EventIndex(a_eventId);
			if (index != -1)
			{
				Event event1 = this.EventGet(index);
				// Birthday and memsesinterval events ask for confirmation first, and answering No
				// leaves everything unchanged.
				if (event1.getEventType() == valEventType.Birthday || event1.getEventType() == valEventType.memsesinterval)
				{
					// Warn if repeating
					String sMessageBoxText = "This is a repeated event. If deleted all future events will also be deleted - Continue ?"; 
					String sCaption = "Warning"; 
					MessageBoxButtons btnMessageBox = MessageBoxButtons.YesNo;
					DialogResult  Result = MessageBox.Show(sMessageBoxText, sCaption, btnMessageBox);
					if (Result == DialogResult.No)
					{
						return;
					}
				}
				if(event1.getStatus() != Event.EditStatus.EVENT_REPEATED)
				{
					  event1.SetStatus(Event.EditStatus.EVENT_DELETED);
					  m_arrayDeleted.Add(event1);
				} 
			
				// Because matching uses the base id, removing one repeated copy also removes its
				// original and every other copy.
				EventRemoveIncludeRepetitionElements(event1);
			}
			else 
			{
                Debug.WriteLine("ERROR - Cannot remove unexisting event");
			}
		}

		public int EventCount()
		{
			return m_array.Count;
		}
		public void EventGet(int a_index, ref Event a_event)
		{
			// An index at or past the end leaves a_event unchanged.
			if (a_index < m_array.Count)
			{
				a_event = (Event)m_array[a_index];
			}
		}
		public Event EventGet(int a_index)
		{
			Event event1 = new Event();
			// Out of range returns a new default Event rather than null. The string overload below
			// does the same when no id matches.
			if (a_index < m_array.Count)
			{
				event1 = (Event)m_array[a_index];
			}
			return event1;
		}

		public Event EventGet(string a_id)
		{

			Event event1 = new Event();
			for (int index = 0; index < m_array.Count;index++)
			{
				string id = ((Event)m_array[index]).Id;
				if (a_id == id)
				{
					event1 = (Event) m_array[index];
					break;
				}
			}
			return event1;
		}

		public bool CheckNotification(Event a_event)
		{
			int days = 0;
			int hours = 0;
			int mins = 0;
			switch (a_event.getNotification())
			{
				case valNotification.min15:
					mins = 15;
					break;
				case valNotification.hour1:
					hours = 1;
					break;
				case valNotification.day1:
					days = 1;
					break;
				case valNotification.day3:
					days = 3;
					break;
				case valNotification.week1:
					days = 7;
					break;
				case valNotification.month1:
					days = 30;
					break;
				case valNotification.Never:
					break;
			}
	    
			// Time to care
			System.TimeSpan timeDiff = new System.TimeSpan( days, hours, mins, 0, 0 );
			DateTime now = DateTime.Now;
			DateTime eventTime = a_event.GetDateTime();
	    
			// True only when the event lies between now and now plus the lead time. With day3, an
			// event two days away gives true, while one four days away or already past gives
			// false. Never gives a zero span, so it is true only when the event time equals now.
			bool isNotification = (eventTime >= now && eventTime.Subtract(timeDiff) <= now);
	    
			return isNotification;
		}

		/// <summary>
		/// Linear search on exact id. Returns -1 when no event has that id.
		/// </summary>
		private int EventIndex(String a_id)
		{
			for (int index = 0; index < m_array.Count;index++)
			{
				String id = ((Event)m_array[index]).Id;
				if (a_id == id)
				{
					return index;
				}
			}
			return -1;
		}

		public string getNewId()
		{
			// Produces ids such as "0000000009-" followed by the machine id.
			string id = getEventNo();
			id += @"-" + getMachineId();
	    
			Debug.WriteLine("getNewId - " + id);
			return id;
		}

		public string getMachineId()
		{
			// First try with MAC address, but that is not enough since a portable disk with the app, and other changes can make it change

			string machineId = Machine.GetMacAddress();
			// Falls back to the computer name when no MAC address is returned.
			if (machineId == null)
			{
				machineId = Machine.GetComputerName();
			}
			return machineId;
		}

		private string getEventNo()
		{
			m_idNo++;
			string idStr = m_idNo.ToString(); 
			// Padding to ten digits keeps the counter at a fixed width, which SerilizeIn relies on
			// when it reads the first ten characters back.
			idStr = idStr.PadLeft(10,'0');

			return idStr;
		}

		public bool GetNotifyDone(string a_id)
		{
			for (int index = 0; index < m_array.Count;index++)
			{
				Event event1 = (Event)m_array[index];
				if (event1.Id == a_id)
				{
					// The done flag is kept per machine id. An id that is not in the list returns
					// false, and SetNotifyDone does nothing for it.
					return event1.GetNotifyDone(getMachineId());
				}
			}
			return false;
		}

		public void SetNotifyDone(string a_id)
		{
			for (int index = 0; index < m_array.Count;index++)
			{
				Event event1 = (Event)m_array[index];
				if (event1.Id == a_id)
				{
					event1.SetNotifyDone(getMachineId());
					return;
				}
			}
		}

		public bool checkTrial()
		{
			// Defaults to true and is replaced by the stored value on load. It is written back on
			// every save.
			return trial;
		}

		public void unsetTrial()
		{
			trial = false;
		}

		public void setTrial()
		{
			trial = true;
		}

		public void Trace()
		{
			// Writes a separator, then each event's own trace in list order.
			Debug.WriteLine("-----------------------------------------");
	    
			for (int index = 0; index < m_array.Count;index++)
			{
				Event event1 = (Event)m_array[index];
				event1.Trace();
			}
		}
	}
}
