/*
 * Pairs a name with a Stream in a mutable holder. It only stores and returns the two values and
 * never opens, reads or disposes the stream.
 */
using System.IO;

namespace NPersistence.NHibernate.packaging
{
    public class NamedInputStream
    {
		private string name;
	
		private Stream stream;
	
		public NamedInputStream(string name, Stream stream) 
		{
			this.name = name;
			this.stream = stream;
		}
	
		public Stream getStream() 
        {
			return stream;
		}
	
		public void setStream(Stream stream) 
        {
			this.stream = stream;
		}
	
		public string getName() 
        {
			return name;
		}
	
		public void setName(string name) 
        {
			this.name = name;
		}
	}
}
