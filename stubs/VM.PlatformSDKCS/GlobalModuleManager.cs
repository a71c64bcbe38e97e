// Stand-in for the vision platform's VM.PlatformSDKCS.GlobalModuleManager: the global modules
// (global variables, data queues, lights) of the vision server. With no server there are none.
// The global script module's commands (GlobalSetParams/GlobalGetParams, one JSON message a call)
// get a plain engine: it keeps the script, password and references it is sent and hands them back,
// and no script is ever compiled.
using System.IO;
using System.Text.Json.Nodes;
using static VM.PlatformSDKCS.QualavexSdkDefine;

namespace VM.PlatformSDKCS
{
    public class GlobalModuleManager
    {
        public QUALAVEX_MODULE_BASIC_INFO_LIST? GetModuleListByType(uint moduleType)
        {
            return new QUALAVEX_MODULE_BASIC_INFO_LIST { astModuleInfo = new QUALAVEX_MODULE_BASIC_INFO[0] };
        }

        public void BindGlobalVarParam(QUALAVEX_BIND_GLOBALVAR_PARAM_INFO_LIST bindings)
        {
            throw new VmException(ModuleManager.NotConnected);
        }

        private string scriptText;
        private string scriptPassword;
        private string scriptRefrences;

        /// <summary>
        /// 4021 (the script file to compile, or the password alone) and 4024 (save) keep the text of
        /// the file they name and the password; 4023 keeps the references. 0 is success.
        /// </summary>
        public int GlobalSetParams(string json)
        {
            JsonNode message = JsonNode.Parse(json);
            JsonNode body = message["body"];
            switch ((int)message["head"]["command"])
            {
                case 4021:
                case 4024:
                    string filePath = (string)body?["filePath"];
                    if (!string.IsNullOrEmpty(filePath))
                        scriptText = File.ReadAllText(filePath);
                    scriptPassword = (string)body?["password"];
                    return 0;
                case 4023:
                    scriptRefrences = (string)body?["refrences"];
                    return 0;
                default:
                    throw new VmException(ModuleManager.NotConnected);
            }
        }

        /// <summary>
        /// 4020 answers with a new file holding the kept script, the password and the references;
        /// 4022 with a new file saying that no vision platform compiled the script.
        /// </summary>
        public int GlobalGetParams(string json, ref string result)
        {
            JsonNode message = JsonNode.Parse(json);
            int command = (int)message["head"]["command"];
            string filePath = Path.GetTempFileName();
            JsonObject body = new JsonObject();
            if (command == 4020)
            {
                File.WriteAllText(filePath, scriptText ?? "");
                body["password"] = scriptPassword;
                body["refrences"] = scriptRefrences;
            }
            else if (command == 4022)
            {
                File.WriteAllText(filePath, "No vision platform is installed: the script was not compiled.");
            }
            else
            {
                File.Delete(filePath);
                throw new VmException(ModuleManager.NotConnected);
            }
            body["filePath"] = filePath;
            message["head"]["type"] = "response";
            message["body"] = body;
            result = message.ToJsonString();
            return 0;
        }
    }
}
