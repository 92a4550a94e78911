/*
 * Reads and writes installer configuration as XML and keeps a registry-backed list of auto-run
 * programs. XmlObject runs one element's serialization and parsing and hands attributes, text and
 * children to virtual hooks, which XmlInstall and XmlDirectory override to fill their fields.
 * XmlInstall collects its File, BatchFile, ComFile and Directory children into separate lists in
 * document order. AutoRunSetting pairs two registry keys: an order subkey maps the names "0", "1",
 * … to file names, and the parent key maps each file name to its command line.
 */
namespace SYMERIX.OpenInstaller.XmlConfiguration {
	using System;
	using System.Xml;

	/// <summary>
	/// Subclasses override only the hooks they need; the base hooks write nothing and read nothing,
	/// except DeserializeChildren, which skips the child.
	/// </summary>
	class XmlObject {
		public XmlObject() {
		}

		/// <summary>
		/// The default tag is the runtime type's full name, so an XmlInstall is written as an
		/// element named SYMERIX.OpenInstaller.XmlConfiguration.XmlInstall.
		/// </summary>
		public virtual void Serialize(XmlTextWriter xmltw) {
			Serialize(xmltw, GetType().ToString());
		}

		public virtual void Serialize(XmlTextWriter xmltw, string xmlTag) {
			string[] attribNames;
			string[] attribTexts;

			if(xmltw == null) {
				throw new NullReferenceException();
			}
			xmltw.WriteStartElement(xmlTag);
			// Attributes are written right after the start tag because the writer accepts them
			// only before any text or child content.
			SerializeAttributes(out attribNames, out attribTexts);
			// Attributes are written only when both arrays are non-null and equally long;
			// otherwise the element gets none.
			if(attribNames != null && attribTexts != null && attribNames.Length == attribTexts.Length) {
				for(int i = 0; i < attribNames.Length; i++) {
					xmltw.WriteAttributeString(attribNames[i], attribTexts[i]);
				}
			}
			SerializeText(xmltw);
			SerializeChildren(xmltw);
			xmltw.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader on the element's start tag and does nothing otherwise; on return the
		/// reader is past the element's end tag, or past the tag itself for an empty element.
		/// </summary>
		public virtual void Deserialize(XmlTextReader xmltr) {
			if(xmltr == null) {
				throw new NullReferenceException();
			}
			if(xmltr.IsStartElement()) {
				//Process Attributes
				if(xmltr.HasAttributes) {
					xmltr.MoveToFirstAttribute();
					for(int i = 0; i < xmltr.AttributeCount; i++) {
						DeserializeAttributes(xmltr.Name, xmltr.Value);
						xmltr.MoveToNextAttribute();
					}
					// Returns the reader from the last attribute to the element node so the
					// empty-element check and the child scan see the element.
					xmltr.MoveToElement();
				}
				if(!xmltr.IsEmptyElement) {
					DeserializeText(xmltr);
					// Steps from the parent's start tag to its first child element, skipping text
					// and whitespace; at the parent's end tag or end of input the loop stops without a child.
					while(!xmltr.EOF) {
						xmltr.Read(); //Move to the next xml element
						if(xmltr.NodeType == XmlNodeType.Element || xmltr.NodeType == XmlNodeType.EndElement) {
							break;
						}
					}
					// Each DeserializeChildren call must move the reader past one child, or this
					// loop never ends; it stops at the parent's end tag.
					while(xmltr.IsStartElement()) {
						DeserializeChildren(xmltr);
					}
				}
				// After the child loop the reader sits on the end tag, so Skip reads past it; for
				// an empty element Skip moves past the whole element.
				xmltr.Skip(); //Move to next xml element
			}
		}

		protected virtual void SerializeAttributes(out string[] names, out string[] texts) {
			names = null;
			texts = null;
		}

		protected virtual void SerializeText(XmlTextWriter xmltw) {
		}

		protected virtual void SerializeChildren(XmlTextWriter xmltw) {
		}

		protected virtual void DeserializeAttributes(string name, string text) {
		}

		protected virtual void DeserializeText(XmlTextReader xmltr) {
		}

		protected virtual void DeserializeChildren(XmlTextReader xmltr) {
			xmltr.Skip();
		}
	}
}

namespace SYMERIX.OpenInstaller {
	using System;
	using System.Collections;
	using OpenNETCF.Win32;

	/// <summary>
	/// Thrown by the AutoRunSetting constructor when either registry key cannot be opened.
	/// </summary>
	public class RegistryException: Exception {
		public RegistryException() {
		}
	}

	/// <summary>
	/// In AutoRunSetting, FileName is the registry value name in the parent key and CommandLine is
	/// its data.
	/// </summary>
	public class RunSetting {
		public string FileName;
		public string CommandLine;
		public System.Collections.Generic.List<string> strProcess = new System.Collections.Generic.List<string>();
		public System.Collections.Generic.List<string> strProcArgs = new System.Collections.Generic.List<string>();

		public RunSetting() {
		}
	}

	public class AutoRunSetting {
		private const string REG_PATH  = @"Software\Advantech\AutoRun";
		private const string REG_ORDER = @"Order";
		private RegistryKey _key;
		private RegistryKey _subkeyOrder;

		/// <summary>
		/// Both keys are opened writable and must already exist; they are not created here.
		/// </summary>
		public AutoRunSetting() {			
			_key	    = Registry.CurrentUser.OpenSubKey(REG_PATH , true);

			if(_key == null) {
				throw new RegistryException();
			}

			_subkeyOrder = _key.OpenSubKey(REG_ORDER, true);
			if(_subkeyOrder == null) {
				throw new RegistryException();
			}
		}

		/// <summary>
		/// Counts the values in the order subkey, which the other members treat as dense names from
		/// "0" to Count-1.
		/// </summary>
		public int Count {
			get {
				return _subkeyOrder.ValueCount;
			}
		}

		public RunSetting this[int index] {
			get {
				return this.Get(index);
			}
			set {
				this.Set(index, value);
			}
		}

		/// <summary>
		/// The order entry is added only if the command line can be read back; with three entries
		/// the new name is "3".
		/// </summary>
		public void Add(RunSetting setting) {
			_key.SetValue(setting.FileName, setting.CommandLine);
			if(_key.GetValue(setting.FileName) != null) {
				_subkeyOrder.SetValue(Count.ToString(), setting.FileName);
				_subkeyOrder.Flush();
			}
		}

		/// <summary>
		/// Example: with names 0 to 3, deleting index 1 copies "2" to "1" and "3" to "2", then
		/// removes "3".
		/// </summary>
		public void Delete(int index) {
			if(index >= Count || index < 0) {
				throw new ArgumentOutOfRangeException();
			}

			object fileName = _subkeyOrder.GetValue(index.ToString());
			if(fileName == null) {
				throw new ArgumentNullException();
			}

			_key.DeleteValue(fileName.ToString());
			if(_key.GetValue(fileName.ToString()) == null) {
				// Shifts the later order entries down by one and removes the last name, so the
				// names stay dense from zero.
				int count = Count;
				for(int i = index + 1; i < count; i++) {
					_subkeyOrder.SetValue((i - 1).ToString(), _subkeyOrder.GetValue(i.ToString()));
				}
				_subkeyOrder.DeleteValue((count - 1).ToString());
			}
		}

		/// <summary>
		/// Resolves the index to a file name through the order subkey, then reads that name's
		/// command line from the parent key.
		/// </summary>
		public RunSetting Get(int index) {
			if(index >= Count || index < 0) {
				throw new ArgumentOutOfRangeException();
			}

			object fileName = _subkeyOrder.GetValue(index.ToString());
			if(fileName == null) {
				throw new ArgumentNullException();
			}

			RunSetting setting = new RunSetting();
			setting.FileName = Convert.ToString(fileName);

			object commandLine = _key.GetValue(setting.FileName);
			if(commandLine == null) {
				throw new ArgumentNullException();
			}

			setting.CommandLine = Convert.ToString(commandLine);
			return setting;
		}

		/// <summary>
		/// Keeps the index position and writes the new name into it, removes the old name's command
		/// line, then stores the new one.
		/// </summary>
		public void Set(int index, RunSetting setting) {
			if(index >= Count || index < 0) {
				throw new ArgumentOutOfRangeException();
			}

			object oldFileName = _subkeyOrder.GetValue(index.ToString());
			if(oldFileName == null) {
				throw new ArgumentNullException();
			}

			_subkeyOrder.SetValue(index.ToString(), setting.FileName);
			_key.DeleteValue(oldFileName.ToString());
			_key.SetValue(setting.FileName, setting.CommandLine);
		}

		/// <summary>
		/// Matches the keyword as a case-sensitive substring of either the file name or the command
		/// line; returns null instead of an empty array when nothing matches.
		/// </summary>
		public int[] Find(string keyword) {
			ArrayList intArray = new ArrayList();
			for(int i = 0; i < Count; i++) {
				if(this[i].FileName.IndexOf(keyword) >= 0 || this[i].CommandLine.IndexOf(keyword) >= 0) {
					intArray.Add(i);
				}
			}
			if(intArray.Count > 0) {
				return (int[])intArray.ToArray(typeof(int));
			}
			return null;
		}
	}
}

namespace ICSharpCode.SharpZipLib.Zip.Compression {
	/// <summary>
	/// This class stores the pending output of the Deflater.
	/// </summary>
	public class DeflaterPending : PendingBuffer
	{
		/// <summary>
		/// Construct instance with default buffer size
		/// </summary>
		public DeflaterPending() : base(65536)
		{
		}
	}
}

namespace SYMERIX.OpenInstaller.XmlConfiguration {
	using System;
	using System.Collections;
	using System.Xml;

	class XmlInstall : XmlObject {
		public const string TAG_INSTALL = "Install";
		protected const string ATTR_NAME = "name";
		protected const string ATTR_VERSION = "version";
		protected const string ATTR_PLATFORM = "platform";
		protected const string ATTR_CPU = "cpu";
		protected const string ATTR_MODEL = "model";
		private ArrayList _files;
		private ArrayList _batchfiles;
		private ArrayList _comfiles;
		private ArrayList _directories;
		private string _name;
		private string _version;
		private string _platform;
		private string _cpu;
		private string _verTag;
		private string _model;

		/// <summary>
		/// Name and Version start empty, while Platform, CPU and Model stay null until their
		/// attributes are read.
		/// </summary>
		public XmlInstall() {
			_files		 = new ArrayList();
			_batchfiles  = new ArrayList();
			_comfiles	 = new ArrayList();
			_directories = new ArrayList();

			_name		 = "";
			_version	 = "";
		}

		/// <summary>
		/// Attribute names are matched exactly and case-sensitively; other attributes are ignored.
		/// </summary>
		protected override void DeserializeAttributes(string name, string text) {
			switch(name) {
				case ATTR_NAME:
					_name = text;
					break;
				case ATTR_VERSION:
					_version = text;
					break;
				case ATTR_PLATFORM:
					_platform = text;
					break;
				case ATTR_CPU:
					_cpu = text;
					break;
				case ATTR_MODEL:
					_model = text;
					break;

			}
			base.DeserializeAttributes(name, text);
		}

		protected override void DeserializeChildren(XmlTextReader xmltr) {
			XmlFile xmlFile;
			XmlBatchFile xmlBatch;
			XmlComFile xmlCom;
			XmlDirectory xmlDir;
			
			switch(xmltr.Name) {
				case "File":
					xmlFile = new XmlFile();
					if(xmlFile != null) {
						xmlFile.Deserialize(xmltr);
						_files.Add(xmlFile);
					}
					break;
				case "BatchFile":
					xmlBatch = new XmlBatchFile();
					if(xmlBatch != null) {
						xmlBatch.Deserialize(xmltr);
						_batchfiles.Add(xmlBatch);
					}
					break;
				case "ComFile":
					xmlCom = new XmlComFile();
					if(xmlCom != null) {
						xmlCom.Deserialize(xmltr);
						_comfiles.Add(xmlCom);
					}
					break;
				case XmlDirectory.TAG_DIRECTORY:
					xmlDir = new XmlDirectory();
					if(xmlDir != null) {
						xmlDir.Deserialize(xmltr);
						_directories.Add(xmlDir);
					}
					break;
				default:
					// Unknown tags are skipped whole by the base Skip; a recognised child's
					// Deserialize already leaves the reader past it.
					base.DeserializeChildren(xmltr);
					break;
			}
		}

		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		public string Version {
			get {
				return _version;
			}
			set {
				_version = value;
			}
		}

		public string Platform {
			get {
				return _platform;
			}
			set {
				_platform = value;
			}
		}

		public string CPU {
			get {
				return _cpu;
			}
			set {
				_cpu = value;
			}
		}

		public string Model {
			get {
				return _model;
			}
			set {
				_model = value;
			}
		}
		
		/// <summary>
		/// The typed arrays hold elements in document order and are returned as XmlObject[]; an
		/// unlisted enum value gives null.
		/// </summary>
		public XmlObject[] GetContent(EXmlInstallContent type) {
			switch(type) {
				case EXmlInstallContent.File:
					return (XmlFile[])_files.ToArray(typeof(XmlFile));
				case EXmlInstallContent.BatchFile:
					return (XmlBatchFile[])_batchfiles.ToArray(typeof(XmlBatchFile));
				case EXmlInstallContent.ComFile:
					return (XmlComFile[])_comfiles.ToArray(typeof(XmlComFile));
				case EXmlInstallContent.Directory:
					return (XmlDirectory[])_directories.ToArray(typeof(XmlDirectory));
			}
			return null;
		}
	}

	class XmlDirectory : XmlObject {
		public const string TAG_DIRECTORY = "Directory";
		protected const string ATTR_SOURCE = "source";
		protected const string ATTR_DESTINATION = "destination";
		protected const string ATTR_RECURSIVE = "recursive";
		protected string _source, _destination;
		protected bool _recursive;
		
		public XmlDirectory() {
			_source      = null;
			_destination = null;
			_recursive   = false;
		}

		public string Source {
			get {
				return _source;
			}
		}

		public string Destination {
			get {
				return _destination;
			}
		}

		public bool Recursive {
			get {
				return _recursive;
			}
		}

		protected override void DeserializeAttributes(string name, string text) {
			switch(name) {
				case ATTR_SOURCE:
					_source = text;
					break;
				case ATTR_DESTINATION:
					_destination = text;
					break;
				case ATTR_RECURSIVE:
					// Only the exact texts "True" and "False" are read; any other spelling, such
					// as "true", keeps the current value, which starts as false.
					if(text == "True") {
						_recursive = true;
					} else if(text == "False") {
						_recursive = false;
					}
					break;
			}
			base.DeserializeAttributes(name, text);
		}
	}
}
