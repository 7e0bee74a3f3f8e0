<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration.Ajax" %>
