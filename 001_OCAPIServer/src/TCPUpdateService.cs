/*
 * Answers batch reads of CNC device values. A TCP_NcRequestUpdate request carries an array of
 * TDevice entries, and ReceiveUpdate turns each one into a single TDeviceInfo read from the Cnc
 * objects. For string-format R, REG and GLOBAL devices it instead produces several consecutive
 * entries, built by ProcessStringDevice. DispatchPacketByFunctionID then packs hr, the entry count
 * and the filled entries into the reply, and any other function ID gets an empty reply. The output
 * array is allocated for each request, and its entries are written by index through a pinned
 * pointer.
 */
using System;
using System.Text;
using Calleno.OpenCNC;


using DWORD = System.UInt32;

namespace OCAPIServer
{
  public class TCPUpdateService : TCPService
  {
    /// <summary>
    /// Entry count of the output array for one request; because a string device fills several
    /// entries, the output count can exceed the number of devices requested.
    /// </summary>
    private const int UPDATE_SERVICE_BUF_MAX_SIZE = 16384;

    public TCPUpdateService(int nPortNum)
      : base(nPortNum)
    {
      m_ServiceName = "Update(5570)";
    }

    /************************************ Protected Methods **************************************/
    /// <summary>
    /// TCP_NcRequestUpdate: nLength TDevice travel in place of pBufferIn; the reply is
    /// Krnl_Response_NcRequestUpdate: hr, nLength, then nLength TDeviceInfo in place of pBufferOut
    /// </summary>
    protected override unsafe uint DispatchPacketByFunctionID(uint nFuncID, out byte[] output)
    {
      output = null;
      if (nFuncID == (uint)EFunctionID.TCP_NcRequestUpdate)
      {
        // Allocated anew for each request and pinned together with m_WorkBuffer, so the raw
        // pointers into both stay valid during the read.
        BridgeAPIStruct.TDeviceInfo[] deviceInfo = new BridgeAPIStruct.TDeviceInfo[UPDATE_SERVICE_BUF_MAX_SIZE];
        fixed (byte* pBuffer = m_WorkBuffer)
        fixed (BridgeAPIStruct.TDeviceInfo* pDeviceInfo = deviceInfo)
        {
          MMI_Request_NcRequestUpdate* pRequest = (MMI_Request_NcRequestUpdate*)pBuffer;
          int nDeviceInfoCount;
          // The TDevice array starts at the address of pBufferIn inside the pinned work buffer,
          // and nLength is its element count.
          int hr = ReceiveUpdate((BridgeAPIStruct.TDevice*)&pRequest->pBufferIn, pRequest->nLength, pDeviceInfo, out nDeviceInfoCount);
          int nInfoSize = nDeviceInfoCount * sizeof(BridgeAPIStruct.TDeviceInfo);
          // Two ints for hr and nLength come before the entries; for 3 entries the reply is 8 + 3
          // * sizeof(TDeviceInfo) bytes.
          output = new byte[2 * sizeof(int) + nInfoSize];
          fixed (byte* pOutput = output)
          {
            Krnl_Response_NcRequestUpdate* pResponse = (Krnl_Response_NcRequestUpdate*)pOutput;
            pResponse->hr = hr;
            pResponse->nLength = nDeviceInfoCount;
            // Only the nDeviceInfoCount entries actually filled are copied, into the space where
            // pBufferOut sits.
            Buffer.MemoryCopy(pDeviceInfo, &pResponse->pBufferOut, nInfoSize, nInfoSize);
          }
        }
      }
      // Zero when the function ID is not TCP_NcRequestUpdate.
      return (output == null) ? 0 : (uint)output.Length;
    }

    /************************************* Private Methods ***************************************/
    private unsafe int ReceiveUpdate(Calleno.OpenCNC.BridgeAPIStruct.TDevice* pDevice, int nDeviceCount, Calleno.OpenCNC.BridgeAPIStruct.TDeviceInfo* pDeviceInfo, out int nDeviceInfoCount)
    {
      // Only string devices change this, and they set it to ProcessStringDevice's result, which
      // that method never changes from its own initial value; hr therefore equals that initial
      // value whenever this method returns.
      int nErrorFlag = 00000000;
      // nDeviceInfoCount is both the write position and the result count: it advances by one for
      // each scalar device, by ProcessStringDevice's count for a string device, and not at all for
      // an unrecognized type.
      nDeviceInfoCount = 0;
      for (int nDevIndex = 0; nDevIndex < nDeviceCount; nDevIndex++)
      {
        // nNo is the index used for every lookup below, and the first number of the run for string
        // devices.
        int nBase = pDevice[nDevIndex].nNo;
        // The request entry is copied before its type is checked; for a type the switch does not
        // handle, the count is not advanced, so the next device overwrites this entry and the
        // unknown device is absent from the reply.
        pDeviceInfo[nDeviceInfoCount].tDevice = pDevice[nDevIndex];

        switch (pDevice[nDevIndex].nDevType)
        {
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_R:
            // The string is read only for its length; ProcessStringDevice takes the values from
            // the registers themselves.
            if (pDevice[nDevIndex].nFormat == (int)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_STRING)
            {
              int nStrLen = 0;
              nErrorFlag = ProcessStringDevice(Calleno.OpenCNC.Cnc.PLC.RRegister.GetString(nBase), pDevice[nDevIndex], &pDeviceInfo[nDeviceInfoCount], out nStrLen);
              nDeviceInfoCount += nStrLen;
            }
            else
            {
              pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.RRegister[nBase];
              // The value type repeats the client's requested nFormat and is not derived from what
              // the register holds.
              pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
              nDeviceInfoCount++;
            }
            break;

          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_REG:
            if (pDevice[nDevIndex].nFormat == (int)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_STRING)
            {
              int nStrLen = 0;
              // Registry strings take the same path as R registers, reading registry values from
              // nBase onward.
              nErrorFlag = ProcessStringDevice(Calleno.OpenCNC.Cnc.RegistryVar.GetString(nBase), pDevice[nDevIndex], &pDeviceInfo[nDeviceInfoCount], out nStrLen);
              nDeviceInfoCount += nStrLen;
            }
            else
            {
              pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.RegistryVar[nBase];
              pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
              nDeviceInfoCount++;
            }
            break;

          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_SYS:
            {
              // The system variable is read as text: the Vacant marker or an empty string becomes
              // integer 0, anything else is parsed as a double, and text that is not a number
              // makes Double.Parse throw out of this method.
              String strSysVar = Calleno.OpenCNC.Cnc.SystemVar[pDevice[nDevIndex].nGroupID, nBase].ToString();
              if (String.Equals(strSysVar, "Calleno.OpenCNC.Vacant") || String.IsNullOrEmpty(strSysVar))
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = 0;
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_INT;
              }
              else
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.DoubleVal = Double.Parse(strSysVar);
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_DOUBLE;
              }
              nDeviceInfoCount++;
            }
            break;

          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_SYSOCS:
            {
              // Same text handling as system variables, read from CoordStateVar by group and
              // number.
              String strCoordState = Calleno.OpenCNC.Cnc.CoordStateVar[pDevice[nDevIndex].nGroupID, nBase].ToString();
              if (String.Equals(strCoordState, "Calleno.OpenCNC.Vacant") || String.IsNullOrEmpty(strCoordState))
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = 0;
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_INT;
              }
              else
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.DoubleVal = Double.Parse(strCoordState);
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_DOUBLE;
              }
              nDeviceInfoCount++;
            }
            break;

          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_AXIS:
            {
              String strAxisVar = Calleno.OpenCNC.Cnc.AxisVar[pDevice[nDevIndex].nCoordID, nBase].ToString();
              if (String.IsNullOrEmpty(strAxisVar) || String.Equals(strAxisVar, "Calleno.OpenCNC.Vacant"))
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = 0;
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_INT;
              }
              else
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.DoubleVal = Convert.ToDouble(strAxisVar);
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_DOUBLE;
              }
              nDeviceInfoCount++;
            }
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_GLOBAL:
            if (pDevice[nDevIndex].nFormat == (int)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_STRING)
            {
              int nStrLen = 0;
              // Global strings follow the same path, and each entry's value is converted to int
              // inside ProcessStringDevice.
              nErrorFlag = ProcessStringDevice(Calleno.OpenCNC.Cnc.GlobalVar.GetString(nBase), pDevice[nDevIndex], &pDeviceInfo[nDeviceInfoCount], out nStrLen);
              nDeviceInfoCount += nStrLen;
            }
            else
            {
              // Non-string globals go through the same Vacant-or-empty check and double parse as
              // system variables.
              String strGlobalVar = Calleno.OpenCNC.Cnc.GlobalVar[nBase].ToString();
              if (String.Equals(strGlobalVar, "Calleno.OpenCNC.Vacant") || String.IsNullOrEmpty(strGlobalVar))
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = 0;
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_INT;
              }
              else
              {
                pDeviceInfo[nDeviceInfoCount].ocVal.DoubleVal = Double.Parse(strGlobalVar);
                pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_DOUBLE;
              }
              nDeviceInfoCount++;
            }
            break;
          // PLC bits, state, parameters, timers and counters each fill one entry with an integer
          // value, typed with the client's nFormat.
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_DI:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.IBit[nBase];
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_DO:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.OBit[nBase];
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_C:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.CBit[nBase];
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_S:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.SBit[nBase];
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_A:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.ABit[nBase];
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_STATE:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.State[nBase];
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_PARAM:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.Param[nBase];
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_TIMERSTATE:
            // Timer and counter devices read one property of the timer or counter at nBase, chosen
            // by the device type.
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Timer[nBase].State;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_TIMERTYPE:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Timer[nBase].Type;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_TIMERSET:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Timer[nBase].Setting;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_TIMERCUR:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Timer[nBase].Elapse;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_COUNTERSTATE:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Counter[nBase].State;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_COUNTERTYPE:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Counter[nBase].Type;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_COUNTERSET:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Counter[nBase].Setting;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_COUNTERCUR:
            pDeviceInfo[nDeviceInfoCount].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.Counter[nBase].Count;
            pDeviceInfo[nDeviceInfoCount].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)pDevice[nDevIndex].nFormat;
            nDeviceInfoCount++;
            break;
          // Unknown types add nothing; the entry copied before the switch is overwritten by the
          // next device.
          default:
            break;
        }
      }
      return nErrorFlag;
    }

    /// <summary>
    /// Fills nDevCount consecutive entries starting at pDevOut, one per consecutive device number
    /// from tDevIn.nNo, each typed as integer; only the length of szTarget is used.
    /// </summary>
    private unsafe int ProcessStringDevice(string szTarget, BridgeAPIStruct.TDevice tDevIn, BridgeAPIStruct.TDeviceInfo* pDevOut, out int nDevCount)
    {
      int nErrorFlag = 00000000;
      // Example: a 10-character string gives 10 / 4 + 1 = 3 entries, an 8-character one also gives
      // 3, and an empty string gives 1.
      nDevCount = (szTarget.Length / 4) + 1;
      for (int nChrIndex = 0; nChrIndex < nDevCount; nChrIndex++)
      {
        pDevOut[nChrIndex].tDevice.nDevType = tDevIn.nDevType;
        pDevOut[nChrIndex].tDevice.nCoordID = tDevIn.nCoordID;
        pDevOut[nChrIndex].tDevice.nGroupID = tDevIn.nGroupID;
        // With nNo 100 and 3 entries, the entries carry the numbers 100, 101 and 102, and each
        // reads its own register.
        pDevOut[nChrIndex].tDevice.nNo = tDevIn.nNo + nChrIndex;
        pDevOut[nChrIndex].ocVal.nValType = (Calleno.OpenCNC.EOcVariantType)BridgeAPIStruct.VALUE_TYPE.VAL_TYPE_INT;
        // Only R, REG and GLOBAL devices reach this method; any other type would leave nLongVal
        // unset.
        switch (tDevIn.nDevType)
        {
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_R:
            pDevOut[nChrIndex].ocVal.nLongVal = Calleno.OpenCNC.Cnc.PLC.RRegister[tDevIn.nNo + nChrIndex];
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_REG:
            pDevOut[nChrIndex].ocVal.nLongVal = Calleno.OpenCNC.Cnc.RegistryVar[tDevIn.nNo + nChrIndex];
            break;
          case (int)Calleno.OpenCNC.Cnc.DeviceType.DEV_GLOBAL:
            // Global variables are converted to an int with Convert.ToInt32 before being stored.
            pDevOut[nChrIndex].ocVal.nLongVal = Convert.ToInt32(Calleno.OpenCNC.Cnc.GlobalVar[tDevIn.nNo + nChrIndex]);
            break;
          default:
            break;
        }
      }
      return nErrorFlag;
    }
  }
}
