<%@ WebService Language="C#" CodeBehind="DrateVex.asmx.cs" Class="DrateVex.DrateVexWS" %>
