namespace PellaLor.Common.Parser.Majestic12.HtmlParser
{
	/// <summary>
	/// Kind of chunk produced by the HTML parser. The values are set explicitly, so reordering
	/// members does not change stored or compared numbers.
	/// </summary>
	public enum HTMLchunkType
	{
		/// <summary>
		/// plain text
		/// </summary>
		Text=0,    
		/// <summary>
		/// open tag <x ...>
		/// </summary> 
		OpenTag=1, 
		/// <summary>
		/// close tag </x>
		/// </summary>
		CloseTag=2,
		/// <summary>
		/// comment
		/// </summary>
		Comment=3,
		/// <summary>
		/// script <x ...> ... </x>
		/// </summary>
		Script=4
	}
}
