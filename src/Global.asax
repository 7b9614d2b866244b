<%@ Application Codebehind="Global.asax.cs" Inherits="Renraro.ClientAPI.WebApiApplication" Language="C#" %>
