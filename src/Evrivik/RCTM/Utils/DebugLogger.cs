/*
 * DebugLogger is a lazily created singleton that defines the message categories and the message
 * record. LogWindow is a view that shows a list of those records through a LogText component.
 * LogWindow gets its filter type, owning object and message buffer from a Config update in
 * UpdateView. It then rebuilds the whole text from that buffer every frame, showing only the
 * owner's messages in SinglePeepMsg mode. Both readers lock on the DebugLogger instance while they
 * walk the shared list.
 */
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;


namespace Evrivik.RCTM.Utils
{
	public class DebugLogger
	{
		/// <summary>
		/// These values are used as indexes into MsgTypeNames, so their order must match that
		/// array.
		/// </summary>
		public enum DebugMsgType
		{
			GeneralMsg,
			PeepMsg,
			SinglePeepMsg,
			SimulationMsg,
			PresimulationMsg,
			Undefined
		}

		/// <summary>
		/// One log entry: obj is the source used for per-owner filtering, name replaces obj in the
		/// displayed text when it is not empty, and time is in seconds for the timestamp.
		/// </summary>
		public struct MsgData
		{
			public object obj;
			public string name;
			public DebugMsgType msgType;
			public string msg;
			public float time;
		}

		/// <summary>
		/// Indexed by (int)DebugMsgType: six names in the same order as the enum.
		/// </summary>
		public static string[] MsgTypeNames = { "General", "Peeps", "SinglePeep", "Simulation", "PreSimulation", "Undefined" };

		private static DebugLogger instance;

		private DebugLogger()
		{
		}

		/// <summary>
		/// Created on first access and shared afterwards; LogWindow also uses it as its lock
		/// object.
		/// </summary>
		public static DebugLogger Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DebugLogger();
				}

				return instance;
			}
		}

		public void Initialize()
		{
		}

		public void Log( object obj, DebugMsgType type, string msg, string name = "" )
		{
		}

		public void RemoveLogHistoryForNonExistantObjects( object obj )
		{
		}

		private void RemoveObjectMessagesFromList( object obj, List<MsgData> list )
		{
		}

		public void OpenDebugWindow( DebugMsgType type = DebugMsgType.GeneralMsg, object param = null )
		{
		}

		public void CloseDebugWindow()
		{
		}

		public bool IsDebugWindowOpen()
		{
			return false;
		}
	}

	public class LogWindow : BaseView
	{
		/* Data Classes */ 

		public class LogViewData
		{ 
			/// <summary>
			/// UpdateView acts only on Config; a Message update does nothing.
			/// </summary>
			public LogDataType type;			
			public ConfigData config;
		}
		public enum LogDataType
		{
			Config,
			Message
		}
		public struct ConfigData
		{ 
			public object obj;
			public DebugLogger.DebugMsgType type;	
			/// <summary>
			/// The window keeps a reference to this list rather than a copy, so later additions by
			/// the producer show up on the next Update.
			/// </summary>
			public List<DebugLogger.MsgData> msgBuffer;
		}

		/* Inspector */ 
		
		public UnityEngine.UI.Text window;
		
		public UnityEngine.UI.ScrollRect scroll;

		
		/* Member */ 
		
		protected LogText windowText;

		/// <summary>
		/// Filter mode: in SinglePeepMsg, only messages whose obj is the owner are shown.
		/// </summary>
		protected DebugLogger.DebugMsgType type;
		
		/// <summary>
		/// Compared with MsgData.obj by reference.
		/// </summary>
		protected object owner;

		protected List<DebugLogger.MsgData> msgList;
		
		protected int currentMsgsAmount;

		
		/* Event func */ 

		
		public void Awake()
		{
			// The Text assigned to window must also carry a LogText component, because both
			// UpdateView and Update write through it.
			this.windowText = this.window.GetComponent<LogText>();
		}


		/* Override func */ 

		
		public override void UpdateView(object data)
		{
			// Reads the shared buffer while holding the lock on the logger singleton, the same
			// lock that Update takes.
			lock(DebugLogger.Instance)
			{			
				// A direct cast throws InvalidCastException for any other type; only null reaches
				// the check below.
				LogViewData viewData = (LogViewData)data;
				
				if(viewData == null){ return; }
				
				switch(viewData.type)
				{
					case LogDataType.Config:
						
						this.type = viewData.config.type;
						this.msgList = viewData.config.msgBuffer;
						this.owner = viewData.config.obj;
				
						// The text is rebuilt from scratch, so reconfiguring never mixes in lines
						// from the previous owner.
						this.windowText.ClearBuffer();
						this.currentMsgsAmount = this.msgList.Count;
						
						foreach(DebugLogger.MsgData msg in this.msgList)
						{
							if(this.type == DebugLogger.DebugMsgType.SinglePeepMsg)
							{
								if(msg.obj == this.owner)
								{
									// Each line gets a "[Name]-" prefix from MsgTypeNames, such as
									// "[Peeps]-" for PeepMsg. After each line, the scroll
									// content's top offset is set to the text's preferred height
									// so the scroll area grows with the log.
									this.windowText.Log(msg.obj, "[" + DebugLogger.MsgTypeNames[(int)msg.msgType] + "]-" + msg.msg, msg.name, msg.time);
									this.scroll.content.GetComponent<RectTransform>().offsetMax = new Vector2(0, this.window.preferredHeight);
								}
							}
							else
							{							
								this.windowText.Log(msg.obj, "[" + DebugLogger.MsgTypeNames[(int)msg.msgType] + "]-" + msg.msg, msg.name, msg.time);
								this.scroll.content.GetComponent<RectTransform>().offsetMax = new Vector2(0, this.window.preferredHeight);			
							}
						}
						break;
					
					case LogDataType.Message:		
						break;
				}
			}
		}
		
		
		/* Class func */ 
		
		
		// Update is called once per frame
		public void Update()
		{
			
			// Every frame, the text is rebuilt from the full buffer. msgList must have been set by
			// a Config update before the first Update, or its Count access fails.
			lock(DebugLogger.Instance)
			{
				this.windowText.ClearBuffer();
			
				for (int i = 0; i < msgList.Count; i++)
				{
					if(type == DebugLogger.DebugMsgType.SinglePeepMsg)
					{
						DebugLogger.MsgData msg = msgList[i];
						
						if(msg.obj == this.owner)
						{
							this.windowText.Log(msgList[i].obj, "[" + DebugLogger.MsgTypeNames[(int)msgList[i].msgType] + "]-" + msgList[i].msg, msgList[i].name, msgList[i].time);
							this.scroll.content.GetComponent<RectTransform>().offsetMax = new Vector2(0, this.window.preferredHeight);
						}
					}
					else
					{							
						// Unlike the single-peep branch, this passes float.MinValue, so LogText
						// stamps these lines with the current Time.time instead of the stored
						// time.
						this.windowText.Log(msgList[i].obj, "[" + DebugLogger.MsgTypeNames[(int)msgList[i].msgType] + "]-" + msgList[i].msg, msgList[i].name, float.MinValue);
						this.scroll.content.GetComponent<RectTransform>().offsetMax = new Vector2(0, this.window.preferredHeight);			
					}
				}
			}
		}
	}
}
