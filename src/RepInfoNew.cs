/*
 * Holds a status flag, activation counts, a message and an error code.
 */
using System;
class RepInfoNew
{   
	
	private Boolean Statue;             
	private int AlreadyActive;                     
	/// <summary>
	/// Starts at five, while ErrorCode starts at -1.
	/// </summary>
	private int TotalActive = 5;                  
	private String Message = string.Empty;               
	private int ErrorCode = -1;     
}
