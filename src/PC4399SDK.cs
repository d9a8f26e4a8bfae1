/*
 * Exposes the native library named by DLL_SDK_NAME as static P/Invoke declarations: setup with a
 * result callback, a boolean launch query, login reporting, purchase, and a version query. Every
 * import uses stdcall and SetLastError, so Marshal.GetLastWin32Error is valid right after a call.
 * DoPay alone is declared Unicode and passes MGPayInfo by reference. Delegates given as callbacks
 * must stay referenced in managed code while native code may still call them.
 */
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// 4399盒子SDK与Unity交互类
/// </summary>
public class PC4399SDK
{
  /// <summary>
  /// The library is resolved by this file name when an import is first called, so it must match the
  /// native plugin's name.
  /// </summary>
  private const string DLL_SDK_NAME = "PC4399SDK";
  
  /// <summary>
  /// 初始化SDK
  /// </summary>
  /// <param name="appKey">游戏AppKey</param>
  /// <param name="unionId">游戏UnionId</param>
  /// <param name="callback">初始化结果回调</param>
  [DllImport(DLL_SDK_NAME, EntryPoint = "InitMGSDK", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
  public static extern void InitSDK(string appKey, string unionId, InitResultCallback callback);
  
  /// <summary>
  /// 是否启动自4399小游戏盒子
  /// </summary>
  [DllImport(DLL_SDK_NAME, EntryPoint = "IsStartFromFunnyCore", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
  public static extern bool IsStartFromFunnyCore();

  /// <summary>
  /// [安卓游戏开始自4399盒子时] 设置游戏登录信息（必须在登录成功后调用）
  /// </summary>
  /// <param name="userId">玩家UserId</param>
  /// <param name="userName">玩家UserName</param>
  [DllImport(DLL_SDK_NAME, EntryPoint = "SetMGLogin", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
  public static extern void SetMGLogin(string userId, string userName);
  
  /// <summary>
  /// 购买道具（务必保证道具信息由服务器生成，游戏本身不能修改服务器返回的道具信息）
  /// 道具购买结果只会通过SDK内的回调进行回调
  /// </summary>
  /// <param name="payInfo">购买信息</param>
  /// <param name="callback">购买结果回调</param>
  [DllImport(DLL_SDK_NAME, EntryPoint = "DoMGPay", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
  public static extern void DoPay(ref MGPayInfo payInfo, PayResultCallBack callback);
  
  /// <summary>
  /// 获取版本号
  /// </summary>
  [DllImport(DLL_SDK_NAME, EntryPoint = "GetMGVersion", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
  public static extern string GetMGVersion();

}
