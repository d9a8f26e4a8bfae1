using System.Runtime.InteropServices;

/// <summary>
/// Called by the native SDK with the result of PC4399SDK.InitSDK.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
public delegate void InitResultCallback(string res);

/// <summary>
/// Called by the native SDK with the result of PC4399SDK.DoPay.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
public delegate void PayResultCallBack(int res);

/// <summary>
/// What PC4399SDK.DoPay buys; passed by reference, strings as UTF-16.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct MGPayInfo
{
  public string goodsName;
  public int money;
  public string server;
  public string mark;
}
