using System;
using System.Runtime.InteropServices;

namespace CommonBralavia.DataTypes
{
  /// <summary>
  /// Sequential Unicode layout mirrored from native code; changing field order or sizes changes
  /// Marshal.SizeOf and m_control_block.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct TYPE_MODULE_ABOUT
  {
    public Int32                 m_control_block;            /*!< IN */
    public Int32                 m_client_id;                /*!< Client id */
    public Int32                 m_build;                    /*!< Build number */
    public Int32                 m_database_common_build;    /*< Database common build number */
    public Int32                 m_database_client_build;    /*!< Database client build number */
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 19)]  //19 = TYPE_MODULE_ABOUT_MAX_STRING + 1 (another character for null termination)
    public String                m_version;                  /*!< Version */
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 131)]
    public String                m_company_name;             /*!< Company name */
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 131)]
    public String                m_copyright;                /*!< Copyright */
  } // TYPE_MODULE_ABOUT
}
