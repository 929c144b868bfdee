namespace MyEventLog
{
	using System;
	using System.IO;

	/// <summary>
	/// The standard logging utility: each message is appended, with its time, to MyNewsReader.log
	/// beside the program.
	/// </summary>
	public static class Logging
	{
		public static void Write( string message )
		{
			string log = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "MyNewsReader.log" );
			File.AppendAllText( log, DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" ) + " " + message + Environment.NewLine );
		}
	}
}
