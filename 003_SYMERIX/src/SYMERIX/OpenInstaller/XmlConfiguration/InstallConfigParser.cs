/*
 * Reads an installer configuration file from disk into an XmlOpenInstaller. The file is opened
 * with a StreamReader that detects byte-order marks, wrapped in an XmlTextReader with external
 * resolution turned off, and passed to the object's Deserialize. File entries get their source,
 * destination and right one attribute at a time through DeserializeAttributes.
 */
using System;
using System.IO;
using System.Xml;
using SYMERIX.OpenInstaller.Utils;

namespace SYMERIX.OpenInstaller.XmlConfiguration
{
	public class InstallConfigParser
	{
		#region Construction

		public InstallConfigParser()
		{
		}

		#endregion

		#region Methods

		internal XmlOpenInstaller Parse(string filename)
		{
			// The path is checked before opening, so a missing file raises a FileNotFoundException
			// that carries no file name.
			if (!File.Exists(filename))
			{
				throw new FileNotFoundException();
			}

			XmlOpenInstaller XmlInstallFile = new XmlOpenInstaller();

			using (StreamReader InstallReader = new StreamReader(filename, true))
			{
				XmlTextReader XmlReader = new XmlTextReader(InstallReader);
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched.
				XmlReader.XmlResolver = null;

				XmlInstallFile.Deserialize(XmlReader);
			}

			return XmlInstallFile;
		}

		#endregion
	}

	#region Files

	// Classe contenant le détail d'un fichier d'installation
	internal class XmlFile : XmlObject
	{
		public const string TAG_FILE = "File";
		protected const string ATTR_SOURCE = "source";
		protected const string ATTR_DESTINATION = "destination";
		protected const string ATTR_RIGHT = "right";


		protected string _source;
		protected string _destination;
		protected EFileRight _right;


		#region Construction

		public XmlFile()
		{
			this._right = EFileRight.ReplaceIt;
		}

		#endregion

		#region Properties

		public string Source
		{
			get
			{
				return this._source;
			}
		}

		public string Destination
		{
			get
			{
				return this._destination;
			}
		}

		public EFileRight Right
		{
			get
			{
				return this._right;
			}
		}

		#endregion

		protected override void DeserializeAttributes(string name, string text)
		{
			switch (name)
			{
				// FILE SOURCE
				case ATTR_SOURCE:
					this._source = text;
					break;

				// FILE DESTINATION
				case ATTR_DESTINATION:
					this._destination = text;
					break;

				// FILE RIGHT
				case ATTR_RIGHT:
					// A name that is not defined in EFileRight leaves the ReplaceIt default set in
					// the constructor instead of throwing.
					if (Enum.IsDefined(typeof(EFileRight), text))
					{
						this._right = (EFileRight)EnumEx.Parse(typeof(EFileRight), text);
					}
					break;
			}

			// Every attribute is also passed to the base class, including the three handled above.
			base.DeserializeAttributes(name, text);
		}
	}

	/// <summary>
	/// Only adds a tag name; the fields and attribute handling come from XmlFile.
	/// </summary>
	internal class XmlComFile : XmlFile
	{
		public const string TAG_COMFILE = "ComFile";

		public XmlComFile()
		{
		}
	}

	#endregion

}
