/*
 * Data contract that carries only the ResultCode of a call.
 */
namespace Calrevel.Connect.DataContracts
{
	public class Response
	{
		public ResultCode Result { get; set; }
	}
}
