(self.webpackJsonp=[]).push([[49],{7:function(e,t){var n={client_id:"CID123",env:"production"}}}]);
