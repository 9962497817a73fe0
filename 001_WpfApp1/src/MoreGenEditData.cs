/*
 * Builds bindable rows for a WPF list of named checkboxes and of files and folders under a
 * development root, each raising PropertyChanged when a bound property is set. A file row reads
 * its enabled state, colour, timestamp and initial resource-pack flag from its path and from four
 * path-keyed dictionaries shared with the caller. Setting IsResPak writes the new flag to the
 * row's path and every descendant, then walks up the ancestors and recomputes each folder's
 * three-state flag from its direct children.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;

namespace WpfApp1
{
	/// <summary>
	/// Name and selection flag for one list entry; each setter notifies under the property's own
	/// name.
	/// </summary>
	internal class MoreGenListInfo : INotifyPropertyChanged
	{
		string cbname;
		bool isSel;
		public MoreGenListInfo(string _cbname, bool _isSel)
		{
			this.cbname = _cbname;
			this.isSel = _isSel;
		}

		public string cbName
		{
			get { return cbname; }
			set
			{
				this.cbname = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("cbName"));
			}
		}
		public bool IsSel
		{
			get { return isSel; }
			set
			{
				this.isSel = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSel"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}

	internal class MoreEditShowInfo : INotifyPropertyChanged
	{
		/// <summary>
		/// These four maps are keyed by full path and held by reference, so writes made here are
		/// visible to the caller and to other rows built with the same maps.
		/// </summary>
		private Dictionary<string, bool?> dirConfig;
		private Dictionary<string, bool?> fileConfig;
		private Dictionary<string, bool?> resDirConfig;
		private Dictionary<string, bool?> resFileConfig;
		private SolidColorBrush textColor;
		private string name;
		private string endStr;
		public string path;
		public string time;
		public string devPath;
		public bool isDir;
        public bool isEnabel;
		public bool isResEnabel;
		public bool? isUpdate = false;
		public bool? isResPak = false;
		public MoreEditShowInfo(Dictionary<string, bool?> _dirConfig, Dictionary<string, bool?> _fileConfig, Dictionary<string, bool?> _resDirConfig, Dictionary<string, bool?> _resFileConfig, string _name, string _endStr, string _path, bool _isDir, string _devPath)
        {
			// The displayed name always gets a leading underscore, so "a" shows as "_a".
			this.name = "_" + _name;
			this.endStr = _endStr;
			this.path = _path;
			this.isDir = _isDir;
			this.dirConfig = _dirConfig;
			this.fileConfig = _fileConfig;
			this.resDirConfig = _resDirConfig;
			this.resFileConfig = _resFileConfig;
			this.devPath = _devPath;

			// Appending the separator to both sides stops prefix matches: "dev/scene" and
			// "dev/scene/x" match, "dev/scenery" does not.
			string pat1 = Path.Combine(devPath, "scene") + Path.DirectorySeparatorChar;
			string pat2 = Path.Combine(devPath, "mp3") + Path.DirectorySeparatorChar;
			string pat3 = Path.Combine(devPath, "anim") + Path.DirectorySeparatorChar;
			string spath = path + Path.DirectorySeparatorChar;


			// Contains matches the folder anywhere in the path, not only at its start.
			if (spath.Contains(pat1) || spath.Contains(pat2) || spath.Contains(pat3))
			{
				this.isResPak = false;
				this.isEnabel = true;
				this.isUpdate = false;
			}
			else
			{
				this.isResPak = true;
				this.isEnabel = false;
				this.isUpdate = true;
			}

			// The resource checkbox starts with the same enabled state as the row.
			this.isResEnabel = isEnabel;

			// Enabled folders get a green brush, enabled files black, and disabled rows grey.
			if (isEnabel)
			{
				if (isDir)
				{
					textColor = new SolidColorBrush(Color.FromArgb(255, 0, 122, 88));
				}
				else
				{
					textColor = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
				}
			}
            else
            {
				textColor = new SolidColorBrush(Color.FromArgb(255, 110, 110, 110));
			}

			// The timestamp is read from disk once here and is only changed again through the Time
			// setter.
			if (isDir)
			{
				DirectoryInfo info = new DirectoryInfo(path);
				time = info.LastWriteTime.ToString();
			}
			else
			{
				FileInfo temp = new FileInfo(path);
				time = temp.LastWriteTime.ToString();
			}

			// Only enabled rows read the saved flag; disabled rows keep isResPak true. Fields are
			// set directly, so nothing is written back to the maps.
			if (isEnabel)
			{

				if (isDir)
				{
					// A path with no saved entry defaults to false.
					if (resDirConfig.TryGetValue(path, out bool? t1))
					{
						isResPak = t1;
					}
					else
					{
						isResPak = false;
					}
				}
				else
				{
					// A file whose name contains "_9999_" is forced to true and its resource
					// checkbox is disabled.
					if (Path.GetFileNameWithoutExtension(path).Contains("_9999_"))
					{
						this.isResPak= true;
						isResEnabel = false;
						return;
					}
					else
                    {
						if (resFileConfig.TryGetValue(path, out bool? t1))
						{
							isResPak = t1;
						}
						else
						{
							isResPak = false;
						}
					}
				}
			}
		}

		public string ShowStr
		{
			get { return name; }
			set
			{
				this.name = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowStr"));
			}
		}

		public string EndStr
		{
			get { return endStr; }
			set
			{
				this.endStr = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EndStr"));
			}
		}
		public bool? IsUpdate
		{
			get { return isUpdate; }
			set
			{
				this.isUpdate = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsUpdate"));
			}
		}

		/// <summary>
		/// Recomputes the flag of every ancestor of cpath and stores it in useDirConfig; selType 1
		/// uses the selection maps and any other value uses the resource maps.
		/// </summary>
		private void CheckParent(string cpath, Dictionary<string, bool?> useDirConfig, int selType)
		{
			string ppath = Path.GetDirectoryName(cpath);

			// Recursion stops at the filesystem root, at a missing folder, or at a parent whose
			// string equals devPath exactly.
			if (!string.IsNullOrWhiteSpace(ppath) && Directory.Exists(ppath) && ppath != devPath)
			{
				bool? psbool = false;

				if(selType == 1)
                {
					psbool = GetIsSel(ppath);
				}
                else
                {
					psbool = GetIsRes(ppath);
				}

				
				useDirConfig[ppath] = psbool;

				CheckParent(ppath, useDirConfig, selType);

			}

		}

		/// <summary>
		/// Returns true when no direct child is false and every child has a non-null entry, false
		/// when every child is false, and null otherwise.
		/// </summary>
		public bool? GetIsSel(string parentDir)
        {

			bool fff = false;

			int i1 = 0;
			string[] dirs = Directory.GetDirectories(parentDir, "*.*", SearchOption.TopDirectoryOnly);
			foreach (string dir in dirs)
			{
				// When TryGetValue fails, config is null, so a child with no entry counts like an
				// explicit null.
				if (dirConfig.TryGetValue(dir, out bool? config))
				{
					if (config == false)
					{
						i1++;
					}
				}

				if (fff == false && config == null)
				{
					fff = true;
				}
			}
			string[] fs = Directory.GetFiles(parentDir, "*.*", SearchOption.TopDirectoryOnly);
			foreach (string f in fs)
			{
				if (fileConfig.TryGetValue(f, out bool? config))
				{
					if (config == false)
					{
						i1++;
					}
				}

				if (fff == false && config == null)
				{
					fff = true;
				}
			}

			// Forcing -1 makes the count match neither 0 nor the child total, so the result
			// becomes null.
			if (i1 == 0 && fff)
			{
				i1 = -1;
			}

			bool? sche = true;

			// With 3 children: 0 false gives true, 3 false gives false, 1 false gives null; an
			// empty folder returns true.
			if (i1 == 0)
			{
				sche = true;
			}
			else if (i1 == dirs.Count() + fs.Count())
			{
				sche = false;
			}
			else
			{
				sche = null;
			}

			return sche;
		}
		public bool IsEnabel
		{
			get { return isEnabel; }
			set
			{
				this.isEnabel = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabel"));
			}
		}

		public bool IsResEnabel
		{
			get { return isResEnabel; }
			set
			{
				this.isResEnabel = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsResEnabel"));
			}
		}

		/// <summary>
		/// Setting this updates the whole subtree in the resource maps and then the ancestors,
		/// before notifying the view.
		/// </summary>
		public bool? IsResPak
		{
			get { return isResPak; }
			set
			{
				this.isResPak = value;

				// Only an explicit false takes this branch; null falls to the else branch and is
				// written as true.
				if (isResPak == false)
				{
					if (isDir)
					{
						resDirConfig[path] = false;
						// Search is recursive, so every nested folder and file under the row is
						// overwritten.
						string[] dirs = Directory.GetDirectories(path, "*.*", SearchOption.AllDirectories);
						foreach (string dir in dirs)
						{
							resDirConfig[dir] = false;
						}

						string[] fs = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

						foreach (string f in fs)
						{
							// "_9999_" files are skipped here, keeping whatever value they already
							// had; the true branch below writes them too.
							if (!Path.GetFileNameWithoutExtension(f).Contains("_9999_"))
							{
								resFileConfig[f] = false;
							}

						}
					}
					else
					{
						resFileConfig[path] = false;
					}

				}
				else
				{
					if (isDir)
					{
						resDirConfig[path] = true;
						string[] dirs = Directory.GetDirectories(path, "*.*", SearchOption.AllDirectories);
						foreach (string dir in dirs)
						{
							resDirConfig[dir] = true;
						}

						string[] fs = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

						foreach (string f in fs)
						{
							resFileConfig[f] = true;
						}
					}
					else
					{
						resFileConfig[path] = true;
					}

				}


				// Ancestors are refreshed only after the subtree is written, because GetIsRes
				// reads the children's new values.
				CheckParent(path, resDirConfig, 2);

				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsResPak"));
			}
		}

		/// <summary>
		/// Read-only view of the public path field; it raises no change event.
		/// </summary>
		public string PathStr => path;

		public string Time
		{
			get { return time; }
			set
			{
				this.time = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Time"));
			}
		}

		public SolidColorBrush TextColor
		{
			get { return textColor; }
			set
			{
				this.textColor = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TextColor"));
			}
		}


		/// <summary>
		/// Same rules as GetIsSel, but reads the resource maps: true when no child is false or
		/// unset, false when every child is false, otherwise null.
		/// </summary>
		public bool? GetIsRes(string parentDir)
        {
			bool fff = false;

			int i2 = 0;
			string[] dirs = Directory.GetDirectories(parentDir, "*.*", SearchOption.TopDirectoryOnly);
			foreach (string dir in dirs)
			{
				if (resDirConfig.TryGetValue(dir, out bool? config))
				{
					if (config == false)
					{
						i2++;
					}
				}

				if (fff == false && config == null)
				{
					fff = true;
				}
			}
			string[] fs = Directory.GetFiles(parentDir, "*.*", SearchOption.TopDirectoryOnly);
			foreach (string f in fs)
			{
				if (resFileConfig.TryGetValue(f, out bool? config))
				{
					if (config == false)
					{
						i2++;
					}
				}

				if (fff == false && config == null)
				{
					fff = true;
				}
			}

			if (i2 == 0 && fff)
			{
				i2 = -1;
			}

			bool? sche = true;

			if (i2 == 0)
			{
				sche = true;
			}
			else if (i2 == dirs.Count() + fs.Count())
			{
				sche = false;
			}
			else
			{
				sche = null;
			}

			return sche;
		}



		public event PropertyChangedEventHandler PropertyChanged;
	}
}
