using System;
namespace DrateVex.ServiceReference1 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IABMOCXTransactionService")]
    public interface IABMOCXTransactionService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IABMOCXTransactionService/Process", ReplyAction="http://tempuri.org/IABMOCXTransactionService/ProcessResponse")]
        string Process(int company, int user, string header, string lines);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IABMOCXTransactionService/PrintForm", ReplyAction="http://tempuri.org/IABMOCXTransactionService/PrintFormResponse")]
        string PrintForm(int company, int userId, int formtype, string reference, int formId, int options);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IPrint")]
    public interface IPrint {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrint/Print", ReplyAction="http://tempuri.org/IPrint/PrintResponse")]
        string Print(string templateName, string order, string extra, string user, byte[] xmlData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrint/Print2", ReplyAction="http://tempuri.org/IPrint/Print2Response")]
        string Print2(System.Collections.Generic.Dictionary<string, string> keyValues, byte[] xmlData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrint/GetTemplates", ReplyAction="http://tempuri.org/IPrint/GetTemplatesResponse")]
        DrateVex.ServiceReference1.PrintLabelTemplate[] GetTemplates(System.Collections.Generic.Dictionary<string, string> fields);
    }
}
