/*
 * Serializable, bindable models for the servers the relay handles and for the lines on each one:
 * extensions and trunks, each carrying switches for which event types to report. The notifying
 * properties store the value and then raise PropertyChanged with their own name, so WPF bindings
 * refresh; the auto-properties and the line lists raise nothing. Server keeps four lists split by
 * line kind, and Trunk adds two answer-control switches to the four it shares with Extension.
 * App.Copy can deep-copy these objects because binary serialization accepts types marked
 * [Serializable].
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace APIMid.Model
{
    [Serializable]
    public class Server : INotifyPropertyChanged
    {
        /// <summary>
        /// 是否被控制
        /// </summary>
        public bool IsControl { get; set; }

        /// <summary>
        /// 话机数量列表
        /// </summary>
        public List<Extension> AnlogExList = new List<Extension>();

        /// <summary>
        /// 网络话机数量列表
        /// </summary>
        public List<Extension> IPExList = new List<Extension>();

        /// <summary>
        /// Analog中继数量列表
        /// </summary>
        public List<Trunk> AnlogTrunkList = new List<Trunk>();

        /// <summary>
        /// SIP中继数量列表
        /// </summary>
        public List<Trunk> SIPTrunkList = new List<Trunk>();
        
        /// <summary>
        /// Each setter follows the same pattern: store the value, then raise the event if anyone
        /// listens. The null check avoids a NullReferenceException when nothing is bound. Assigning
        /// an unchanged value still raises the event.
        /// </summary>
        private int serverID;
        public int ServerID
        {
            get { return serverID; }
            set
            {
                serverID = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ServerID"));
            }
        }

        private bool startStatus;
        public bool StartStatus
        {
            get { return startStatus; }
            set
            {
                startStatus = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("StartStatus"));
            }
        }

        private string runStatus;
        public string RunStatus
        {
            get { return runStatus; }
            set
            {
                runStatus = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("RunStatus"));
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Address"));
            }
        }
         /// <summary> 是否继续转/拨打 </summary>
        public bool CallAuthority { get; set; }

        /// <summary>
        /// Lists and combo boxes that show a Server without a template display its address, which
        /// is null until Address is set.
        /// </summary>
        public override string ToString()
        {
            return Address;
        }

        /// <summary>
        /// A field-like event keeps its handlers in a delegate field, which binary serialization
        /// includes with the object. Its subscribers must therefore be serializable when the object
        /// is copied that way.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Raises change events only for the four report switches; the id and line number properties
    /// are plain auto-properties.
    /// </summary>
    [Serializable]
    public class Extension : INotifyPropertyChanged
    {
        /// <summary>
        /// These three values form the ToString text. For example, id "3", line_id "12" and LineNum
        /// "801" give "3/12/801", and a null part shows as an empty segment.
        /// </summary>
        public string id { get; set; }
        public string line_id { get; set; }
        public string LineNum { get; set; }

        /// <summary>
        /// 摘机、走机、断电等事件
        /// </summary>
        private bool lineStatusEvent;
        /// <summary>
        /// 振铃、应答、挂机等事件
        /// </summary>
        private bool callStatusEvent;
        /// <summary>
        /// 通话记录事件
        /// </summary>
        private bool callRecord;
        /// <summary>
        /// DTMF按键事件
        /// </summary>
        private bool dTMFEvent;

        /// <summary>
        /// Bound switch for the line-status event kinds named on its backing field.
        /// </summary>
        public bool LineStatusEvent
        {
            get { return lineStatusEvent; }
            set
            {
                lineStatusEvent = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("LineStatusEvent"));
            }
        }
         
        /// <summary>
        /// Bound switch for the call-progress event kinds named on its backing field.
        /// </summary>
        public bool CallStatusEvent
        {
            get { return callStatusEvent; }
            set
            {
                callStatusEvent = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CallStatusEvent"));
            }
        }
        
        public bool CallRecord
        {
            get { return callRecord; }
            set
            {
                callRecord = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CallRecord"));
            }
        }
      
        public bool DTMFEvent
        {
            get { return dTMFEvent; }
            set
            {
                dTMFEvent = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DTMFEvent"));
            }
        }
        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the same "id/line_id/LineNum" form as Trunk, so lines of either kind display alike
        /// in lists.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}/{2}", id, line_id, LineNum);
        }
    }

    /// <summary>
    /// Holds the same four switches as Extension plus PreAnswer and PostAnswer. The two types share
    /// no base class, so a change to the common switches has to be made in both.
    /// </summary>
    [Serializable]
    public class Trunk : INotifyPropertyChanged
    {
        public string id { get; set; }
        public string line_id { get; set; }
        public string LineNum { get; set; }

        /// <summary>
        /// 摘机、走机、断电等事件
        /// </summary>
        private bool lineStatusEvent;
        /// <summary>
        /// 振铃、应答、挂机等事件
        /// </summary>
        private bool callStatusEvent;
        /// <summary>
        /// 通话记录事件
        /// </summary>
        private bool callRecord;
        /// <summary>
        /// DTMF按键事件
        /// </summary>
        private bool dTMFEvent;
        /// <summary>
        /// Answer control before the gateway answers (0x10 in id599)
        /// </summary>
        private bool preAnswer;
        /// <summary>
        /// Answer control after the gateway answers (0x20 in id599)
        /// </summary>
        private bool postAnswer;

        public bool LineStatusEvent
        {
            get { return lineStatusEvent; }
            set
            {
                lineStatusEvent = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("LineStatusEvent"));
            }
        }

        public bool CallStatusEvent
        {
            get { return callStatusEvent; }
            set
            {
                callStatusEvent = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CallStatusEvent"));
            }
        }

        public bool CallRecord
        {
            get { return callRecord; }
            set
            {
                callRecord = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CallRecord"));
            }
        }

        public bool DTMFEvent
        {
            get { return dTMFEvent; }
            set
            {
                dTMFEvent = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DTMFEvent"));
            }
        }

        /// <summary>
        /// Raises PropertyChanged with "PreAnswer"; the name passed must match the property name
        /// exactly, or bindings to it will not refresh.
        /// </summary>
        public bool PreAnswer
        {
            get { return preAnswer; }
            set
            {
                preAnswer = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PreAnswer"));
            }
        }

        public bool PostAnswer
        {
            get { return postAnswer; }
            set
            {
                postAnswer = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PostAnswer"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no line fields set, this returns "//".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}/{2}", id, line_id, LineNum);
        }
    }
}
