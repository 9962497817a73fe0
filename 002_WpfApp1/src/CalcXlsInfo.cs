/*
 * Keeps a file path and a display name, notifying listeners whenever the name is set through
 * file_name.
 */
using System.ComponentModel;
using System.IO;

namespace WpfApp1 {
	class CalcXlsInfo : INotifyPropertyChanged {
		public string filePath;
		public string name = "";
		public CalcXlsInfo( string _filePath ) {
			this.filePath = _filePath;
			// The path C:\data\b.xls gives _b.xls; assigning the field here raises no change
			// notification.
			this.name = "_" + Path.GetFileName( filePath );
		}
		public string file_name {
			get { return name; }
			set { this.name = value; this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "file_name" ) ); }
		}
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
