/*
 * Mirrors the native parameter block passed by reference to Common_ProcessFtpSoft: four Int32
 * fields, then two inline 260-character UTF-16 buffers, laid out in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace CommonBralavia.DataTypes
{
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct TYPE_FTP_SOFT_PARAMS
  {
    public Int32    m_control_block;       /*!< IN */
    public Int32    m_client_id;           /*!< Client id */
    public Int32    m_build;               /*!< Build number */
    public Int32    m_terminal_type;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public String   m_repository1;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public String   m_repository2;
  } // TYPE_FTP_SOFT_PARAMS
}
